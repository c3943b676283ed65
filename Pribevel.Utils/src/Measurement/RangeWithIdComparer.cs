/*
 * Orders ranges by Start, then End, but returns 0 whenever both Start and End agree within the
 * tolerance. With tolerance 0.001, 1.0-2.0 and 1.0005-2.0 compare equal, while 1.0-2.0 sorts
 * before 1.002-2.0.
 */
using System.Collections.Generic;

namespace Pribevel.Utils.Measurement
{
    public class RangeWithIdComparer : Comparer<RangeWithId>
    {
        private readonly Tolerance _tolerance;
        private readonly Comparer<double> _doubleComparer = Comparer<double>.Default;

        public RangeWithIdComparer(Tolerance tolerance)
        {
            _tolerance = tolerance;
        }

        public override int Compare(RangeWithId x, RangeWithId y)
        {
            if (_tolerance.AreEqual(x.Start, y.Start) && _tolerance.AreEqual(x.End, y.End))
            {
                return 0;
            }

            var r = _doubleComparer.Compare(x.Start, y.Start);
            if (r != 0)
            {
                return r;
            }

            return _doubleComparer.Compare(x.End, y.End);
        }
    }
}

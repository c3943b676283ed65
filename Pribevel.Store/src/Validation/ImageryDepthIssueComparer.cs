using System.Collections.Generic;

namespace Pribevel.Store.Validation
{
    /// <summary>
    /// An Interval Issue comparer for ImageryDepthIssues class.
    /// </summary>
    public class ImageryDepthIssueComparer : Comparer<ImageryDepthIssue>
    {
        private readonly Comparer<double> _doubleComparer = Comparer<double>.Default;
        
        /// <summary>
        /// Orders issues by Start, then by End; two issues with equal ranges compare equal whatever
        /// their Type or IsCloud.
        /// </summary>
        public override int Compare(ImageryDepthIssue x, ImageryDepthIssue y)
        {
            // Check to see if the depth ranges are the same first.
            var retVal1 = _doubleComparer.Compare(x.Start, y.Start);
            var retVal2 = _doubleComparer.Compare(x.End, y.End);

            if (retVal1 == 0 && retVal2 == 0)
            {
                return 0;
            }

            // Start decides the order whenever it differs, so End only breaks ties.
            return retVal1 != 0 ? retVal1 : retVal2;
        }
    }
}

/*
 * Checks IncrementHelper.Next against the intervals two callers expect: from the last Start and
 * End, a direction and options, it gives the next interval. Doubles are compared to six decimal
 * places, and integers exactly.
 */
using Pribevel.Utils.Helpers;
using Xunit;

namespace Pribevel.Tests.Utils
{
    public class IncrementHelperTests
    {
        // As the capture pipeline asks for the next depth interval: overlap applied by default.
        [Theory]
        [InlineData(true, 10.5, 11.0)]
        [InlineData(false, 9.5, 10.0)]
        public void DepthIntervalContinuesFromTheLastBoundary(bool increment, double start, double end)
        {
            // From 10–10.5 with length 0.5, going up starts at the old end (10.5 to 11.0). Going
            // down ends at the old start (9.5 to 10.0).
            var next = IncrementHelper.Next(new IncrementOptions<double>(10, 10.5) { RequiredLength = 0.5, Increment = increment });

            Assert.Equal(start, next.Start, 6);
            Assert.Equal(end, next.End, 6);
        }

        // As the imagery increment service asks for box numbers: no overlap, no length given.
        [Theory]
        [InlineData(true, 6)]
        [InlineData(false, 4)]
        public void SingleBoxNumberStepsToTheNeighbouringBox(bool increment, int box)
        {
            var next = IncrementHelper.Next(new IncrementOptions<int>(5, 5) { Increment = increment, ApplyOverlap = false, IsScalar = true });

            Assert.Equal(box, next.Start);
            Assert.Equal(box, next.End);
        }

        [Theory]
        [InlineData(true, false, 8, 10)]
        [InlineData(true, true, 7, 9)]
        [InlineData(false, false, 2, 4)]
        [InlineData(false, true, 3, 5)]
        public void BoxRangeStartsPastTheLastBoxUnlessOverlapped(bool increment, bool overlap, int start, int end)
        {
            // From boxes 5–7 with length 2, going up gives 8–10 without overlap and 7–9 with it.
            // Going down gives 2–4 and 3–5, so End − Start equals the length in every case.
            var next = IncrementHelper.Next(new IncrementOptions<int>(5, 7) { Increment = increment, ApplyOverlap = overlap, RequiredLength = 2 });

            Assert.Equal(start, next.Start);
            Assert.Equal(end, next.End);
        }
    }
}

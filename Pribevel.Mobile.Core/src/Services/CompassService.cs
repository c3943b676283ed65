/*
 * Subscribes to Xamarin.Essentials compass readings, collects the requested number of headings and
 * completes with their circular mean. The compass is started only if it was not already
 * monitoring, and stopped afterwards only in that case, so a caller that already had it running
 * keeps it running.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Pribevel.Mobile.Core.Services
{
    /// <summary>
    /// Reads the device compass and averages the next readings it reports.
    /// </summary>
    public class CompassService : ICompassService
    {
        /// <summary>
        /// Waits for avg readings (at least one) and returns their mean heading. Headings are
        /// averaged as directions, so 350 and 10 give 0, not 180.
        /// </summary>
        public async Task<CompassData> GetReadingAsync(int avg = 1)
        {
            // An avg of 0 or less still waits for one reading.
            var count = Math.Max(1, avg);
            var headings = new List<double>();
            var result = new TaskCompletionSource<CompassData>();

            void OnReadingChanged(object sender, CompassChangedEventArgs e)
            {
                // Readings can arrive on another thread. The lock keeps the count check, the add
                // and the completion together, and any readings after the count is reached are
                // ignored.
                lock (headings)
                {
                    if (headings.Count < count)
                    {
                        headings.Add(e.Reading.HeadingMagneticNorth);
                        if (headings.Count == count)
                        {
                            result.TrySetResult(new CompassData(AverageHeading(headings)));
                        }
                    }
                }
            }

            var started = false;
            // Subscribing before Start ensures the first reading after starting is not missed.
            Compass.ReadingChanged += OnReadingChanged;
            try
            {
                if (!Compass.IsMonitoring)
                {
                    Compass.Start(SensorSpeed.UI);
                    started = true;
                }
                // There is no timeout; the await lasts until enough readings arrive.
                return await result.Task;
            }
            finally
            {
                // The unsubscribe runs even if the await throws.
                Compass.ReadingChanged -= OnReadingChanged;
                if (started && Compass.IsMonitoring)
                {
                    Compass.Stop();
                }
            }
        }

        private static double AverageHeading(List<double> headings)
        {
            double sin = 0, cos = 0;
            foreach (var heading in headings)
            {
                // Each heading is summed as a unit vector. For 350 and 10, the sines cancel and
                // the cosines add, so Atan2 gives 0.
                sin += Math.Sin(heading * Math.PI / 180);
                cos += Math.Cos(heading * Math.PI / 180);
            }
            var degrees = Math.Atan2(sin, cos) * 180 / Math.PI;
            // Atan2 returns values from -180 to 180, so negative results are shifted into 0 to
            // 360; for example, -90 becomes 270.
            return degrees < 0 ? degrees + 360 : degrees;
        }
    }
}

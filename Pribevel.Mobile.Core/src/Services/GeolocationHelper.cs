using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Pribevel.Mobile.Core.Services
{
    /// <summary>
    /// Keeps a running GPS fix between StartLocating and StopLocating, so a capture can use the
    /// latest one without waiting for the receiver.
    /// </summary>
    public class GeolocationHelper
    {
        private static readonly TimeSpan FixTimeout = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(1);

        private CancellationTokenSource _locating;
        private Location _lastLocation;

        /// <summary>
        /// The latest running fix when there is one, otherwise a fresh fix, falling back to the
        /// last known location.
        /// </summary>
        public async Task<Location> GetLocationAsync()
        {
            var location = _lastLocation;
            if (location != null)
            {
                return location;
            }

            return await Geolocation.GetLocationAsync(new GeolocationRequest
            {
                DesiredAccuracy = GeolocationAccuracy.Best,
                Timeout = FixTimeout
            }) ?? await Geolocation.GetLastKnownLocationAsync();
        }

        public void StartLocating()
        {
            StopLocating();
            _lastLocation = null;
            var locating = new CancellationTokenSource();
            _locating = locating;
            Task.Run(async () =>
            {
                while (!locating.IsCancellationRequested)
                {
                    try
                    {
                        var location = await Geolocation.GetLocationAsync(new GeolocationRequest
                        {
                            DesiredAccuracy = GeolocationAccuracy.Best,
                            Timeout = FixTimeout
                        });
                        if (location != null && !locating.IsCancellationRequested)
                        {
                            _lastLocation = location;
                        }
                    }
                    catch (Exception)
                    {
                        // No fix this round (no permission or no signal); the next round tries
                        // again.
                    }

                    try
                    {
                        await Task.Delay(RefreshInterval, locating.Token);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            });
        }

        public void StopLocating()
        {
            _locating?.Cancel();
            _locating = null;
        }
    }
}

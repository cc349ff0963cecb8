/*
 * Tracks the device location. Initialize reports the last known location, then starts a loop that
 * requests fresh fixes and raises OnLocationUpdate for each new one. Terminate clears Initialized
 * and cancels the pending request, which ends the loop.
 */
using System;
using System.Threading;
using Xamarin.Essentials;
using Balloons.Model;

namespace Balloons.Utilities
{
    public static class DeviceHandler
    {
        public static Location LastLocation { get; private set; }

        public static OnLocationUpdate OnLocationUpdate;

        public static bool Initialized { get; private set; }

        private static CancellationTokenSource _cancellationSource;

        /// <summary>
        /// Initialized is set before the loop starts because the loop exits as soon as it reads
        /// false. The first callback may receive null when no last location is known.
        /// </summary>
        public static async void Initialize()
        {
            // Location

            LastLocation = await Geolocation.GetLastKnownLocationAsync();
            OnLocationUpdate?.Invoke(LastLocation);

            Initialized = true;

            _cancellationSource = new CancellationTokenSource();

            // Each request asks for best accuracy and times out after 30 seconds.
            LocationRequestLoop(new GeolocationRequest(GeolocationAccuracy.Best, new TimeSpan(0, 0, 30)));
        }

        public static void Terminate()
        {
            Initialized = false;

            _cancellationSource?.Cancel();

            // Gyro

            Gyroscope.Stop();
        }

        private static async void LocationRequestLoop(GeolocationRequest request)
        {
            while (Initialized)
            {
                Location currentLocation;
                try
                {
                    currentLocation = await Geolocation.GetLocationAsync(request, _cancellationSource.Token);
                }
                catch (OperationCanceledException)
                {
                    // Terminate cancelled the request.
                    break;
                }

                // A fix with the same timestamp as the last reported one is skipped, so repeated
                // identical results raise no update.
                if (currentLocation != null && (LastLocation == null || LastLocation.Timestamp != currentLocation.Timestamp))
                {
                    OnLocationUpdate?.Invoke(currentLocation);

                    LastLocation = currentLocation;
                }
            }
        }

        private static void GyroscopeChanged(object sender, GyroscopeChangedEventArgs e)
        {
        }
    }
}

// Stand-in for Xamarin.Essentials, the phone's platform services. MainThread hands on to Xamarin.Forms;
// Geolocation is the phone's GPS receiver: a fix is the last line "lat lon [alt [speed m/s]]" of the
// file that BALLOONS_GPS names (no file, no fix), about one a second. Gyroscope only stops.
// SecureStorage is the phone's key store: a file of the app's own storage that only its owner may read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }

    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy) : this(accuracy, TimeSpan.Zero)
        {
        }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Speed { get; set; }
        public double? Course { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(ReadFix());

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => GetLocationAsync(request, CancellationToken.None);

        /// <summary>
        /// The request's accuracy and timeout are ignored in this stub, where Xamarin.Essentials
        /// honours them; a fix always comes after a fixed second.
        /// </summary>
        public static async Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            try
            {
                await Task.Delay(1000, cancelToken);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            return ReadFix();
        }

        private static Location ReadFix()
        {
            string path = Environment.GetEnvironmentVariable("BALLOONS_GPS");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;

            string line = File.ReadAllLines(path).LastOrDefault(l => l.Trim().Length > 0);
            if (line == null)
                return null;

            double[] v = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            // Course is never set in this stub, so it stays null even when a speed is given.
            return new Location
            {
                Latitude = v[0],
                Longitude = v[1],
                Altitude = v.Length > 2 ? v[2] : (double?)null,
                Speed = v.Length > 3 ? v[3] : (double?)null,
                Timestamp = DateTimeOffset.Now
            };
        }
    }

    public static class SecureStorage
    {
        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "securestorage.json");

        private static Dictionary<string, string> Read() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        private static void Write(Dictionary<string, string> values)
        {
            File.WriteAllText(FilePath, "");
            File.SetUnixFileMode(FilePath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static Task<string> GetAsync(string key) => Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            var values = Read();
            values[key] = value;
            Write(values);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var values = Read();
            bool removed = values.Remove(key);
            Write(values);
            return removed;
        }
    }

    public class FeatureNotSupportedException : Exception { }

    public class FeatureNotEnabledException : Exception { }

    public class PermissionException : Exception { }

    public class GyroscopeChangedEventArgs : EventArgs { }

    public static class Gyroscope
    {
        public static void Stop()
        {
        }
    }
}

/*
 * Unit tests for model and helper code: DataPackage parsing and its GPS-following mode,
 * Coordinate's course and null comparison, the JSON text parsers, the localized texts and
 * PinHolder's expiry. Most run directly on the test thread. The GPS test uses the fixture's
 * Platform to check which thread the update runs on, and the PinHolder test runs inside app.Main.
 * Tests that change the culture restore it in finally.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Balloons.Model;
using Balloons.Utilities;
using Balloons.ViewModels;
using ControllerApp.Localization;
using Xamarin.Forms.GoogleMaps;
using Xunit;

namespace Balloons.Tests
{
    [Collection("app")]
    public class ModelTests
    {
        private readonly AppFixture app;

        public ModelTests(AppFixture fixture)
        {
            // Unlike AppTests, this constructor does not reset the app; these tests use only the
            // fixture's host and main thread.
            app = fixture;
        }

        [Fact]
        public void TrackerPacketIsReadFieldByField()
        {
            const string json = "{\"device\":\"T7\",\"t\":\"101500\",\"lat\":47.5,\"lon\":19.05,\"alt\":620.5,\"track\":90,\"speed\":12.5," +
                                "\"tem\":21.3,\"pre\":950.5,\"hum\":40,\"vol\":3900,\"rssi\":-70}";
            // Numbers are read as numbers and "t" as text; vol 3900 stays an integer.
            var p = DataPackage.Deserialize(json);
            Assert.Equal(("T7", "101500", 47.5, 19.05, 620.5, 90.0, 12.5), (p.TrackerID, p.DateTime, p.Latitude, p.Longitude, p.Altitude, p.Rotation, p.Speed));
            Assert.Equal((21.3, 950.5, 40.0, 3900, -70), (p.Temperature, p.Pressure, p.Humidity, p.Voltage, p.RSSI));

            var shown = new DataPackage(DataPackageType.Bluetooth);
            var changed = new System.Collections.Generic.List<string>();
            shown.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Update on an existing package fills the same fields and raises PropertyChanged, for
            // example for Pressure.
            shown.Update(json);
            Assert.Equal((950.5, 21.3, "T7", -70), (shown.Pressure, shown.Temperature, shown.TrackerID, shown.RSSI));
            Assert.Contains("Pressure", changed);
        }

        [Fact]
        public void DevicePackageFollowsThePhonesGpsOnTheMainThreadUntilTerminated()
        {
            string gps = Environment.GetEnvironmentVariable("BALLOONS_GPS");
            // Deleting the GPS file first means nothing older than the test's own lines can be
            // read.
            File.Delete(gps);
            var package = new DataPackage(DataPackageType.Device);
            var switched = new DataPackage(DataPackageType.Bluetooth);
            // switched becomes a Device package and then a Bluetooth one again. Its latitude is
            // still 0 at the end, so switching back stops it following the GPS.
            switched.SwitchType(DataPackageType.Device);
            Assert.Equal(DataPackageType.Device, switched.Type);
            switched.SwitchType(DataPackageType.Bluetooth);
            // The 47.1 fix is written before the handler is attached. The test waits for the 47.2
            // fix, reported on the main thread (IsInvokeRequired false).
            File.WriteAllText(gps, "47.1 19.1 200 10\n");
            bool onMain = false;
            package.OnLocationUpdated += () => onMain = !app.Host.Platform.IsInvokeRequired;
            File.AppendAllText(gps, "47.2 19.2 210 20\n");
            AppFixture.Until(() => package.Latitude == 47.2 && onMain);
            Assert.Equal((19.2, 210.0), (package.Longitude, package.Altitude));
            // The fourth field, 20, becomes a Speed of 38.8, a factor of 1.94.
            Assert.Equal(20 * 1.94, package.Speed, 6);
            Assert.Equal(0.0, switched.Latitude);

            // After Terminate and a 1.2 s pause, the 47.3 fix is not picked up within 2.5 s, so
            // the latitude stays 47.2.
            DeviceHandler.Terminate();
            System.Threading.Thread.Sleep(1200);
            File.AppendAllText(gps, "47.3 19.3 220 20\n");
            System.Threading.Thread.Sleep(2500);
            Assert.Equal(47.2, package.Latitude);
        }

        [Fact]
        public void CourseOverGroundIsTheAngleFromThePreviousPosition()
        {
            var c = new Coordinate();
            // The first call has no earlier position and returns null. After that the result is
            // the angle in degrees of the change in the second argument over the change in the
            // first, as with atan2: (0, +0.1) gives 90, (+0.1, 0) gives 0 and (−0.1, −0.1) gives
            // −135.
            Assert.Null(c.CalculateCOG(19.0, 47.0));
            Assert.Equal(90, c.CalculateCOG(19.0, 47.1));
            Assert.Equal(0, c.CalculateCOG(19.1, 47.1));
            Assert.Equal(-135, c.CalculateCOG(19.0, 47.0));

            Coordinate none = null;
            // The overloaded == and != must handle null on either side.
            Assert.True(none == null);
            Assert.False(c == null);
            Assert.True(c != null);
        }

        [Fact]
        public void JsonTextParsersFallBackOnNullAndBadText()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // hu-HU uses a comma as its decimal separator, yet both "2.5" and "2,5" must parse
                // to 2.5, and "2.5" must still parse the same under en-US.
                CultureInfo.CurrentCulture = new CultureInfo("hu-HU");
                Assert.Equal(2.5f, "2.5".ParseFloatFromJSON());
                Assert.Equal(2.5, "2,5".ParseDoubleFromJSON());
                CultureInfo.CurrentCulture = new CultureInfo("en-US");
                Assert.Equal(2.5f, "2.5".ParseFloatFromJSON());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // "null", empty or bad text gives the type's default: an empty string, 0 or 0L.
            Assert.Equal((string.Empty, 0.0, 0.0f, 0, 0L), ("null".ParseStrFromJSON(), "null".ParseDoubleFromJSON(), "".ParseFloatFromJSON(), "x".ParseIntFromJSON(), "null".ParseLongFromJSON()));
            Assert.Equal((42, 1234567890123L), ("42".ParseIntFromJSON(), "1234567890123".ParseLongFromJSON()));
            // An unparseable date falls back to 1 January 1990.
            Assert.Equal(new DateTime(1990, 1, 1), "not a date".ParseDateTimeFromJSON());
            Assert.Equal(new DateTime(2026, 7, 1, 10, 30, 0), "2026-07-01T10:30:00".ParseDateTimeFromJSON());
            // Characters are replaced pairwise by position (' ' to '-', '.' to '_'). Arrays of
            // different lengths give null.
            Assert.Equal("a-b_c", "a b.c".MassReplaceChar(new[] { ' ', '.' }, new[] { '-', '_' }));
            Assert.Null("abc".MassReplaceChar(new[] { 'a' }, new char[0]));
        }

        [Theory]
        [InlineData("en-US", "Login")]
        [InlineData("hu-HU", "Belépés")]
        public void EveryTextThePagesAskForIsThereInEachLanguage(string culture, string login)
        {
            var before = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo(culture);
                // Initialize reloads the texts after the UI culture changes, and runs again in
                // finally once the culture is restored.
                LocalizationManager.Initialize();
                var texts = new LocalizedBase();
                foreach (var property in typeof(LocalizedBase).GetProperties().Where(p => p.PropertyType == typeof(string)))
                {
                    var text = (string)property.GetValue(texts);
                    // Each string property must be non-empty and must not start with "["; the
                    // property name is the failure message.
                    Assert.False(string.IsNullOrEmpty(text) || text.StartsWith("["), property.Name);
                }
                Assert.Equal(login, texts.LoginText);
            }
            finally
            {
                CultureInfo.CurrentUICulture = before;
                LocalizationManager.Initialize();
            }
        }

        [Fact]
        public void PinNotUpdatedForAMinuteLeavesTheMap()
        {
            app.Main(() =>
            {
                // Runs on the main thread because it builds map objects. A pin last updated 61 s
                // ago fails CheckLastUpdate and leaves the static map, so only fresh.Pin remains
                // on it.
                PinHolder.Map = new Map();
                var fresh = new PinHolder(1, new Pin(), 0);
                var stale = new PinHolder(2, new Pin(), 3) { LastUpdate = DateTime.Now.AddSeconds(-61) };
                Assert.True(fresh.CheckLastUpdate());
                Assert.False(stale.CheckLastUpdate());
                Assert.Equal(new[] { fresh.Pin }, PinHolder.Map.Pins);
            });
        }
    }
}

/*
 * Drives the Balloons app end to end through the shared AppFixture. Each test resets the app,
 * moves between screens with text commands such as "type", "tap", "pick", "back" and "answer", and
 * waits for strings to appear in the rendered screen text. Alongside the UI, tests write files
 * that stand for paired devices, phone fixes and receiver lines. They also stop and start the
 * server and read stored rows back from DatabaseInstance.DB. Any test that changes shared state
 * (server, environment variables, Common.Closed, event handlers) puts it back in a finally block,
 * because later tests in the "app" collection use the same fixture.
 */
using System;
using System.IO;
using System.Linq;
using Balloons.Database;
using Balloons.Host;
using Balloons.UI;
using Balloons.Utilities;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace Balloons.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so only one test at a time drives
    /// the shared app, server and database.
    /// </summary>
    [Collection("app")]
    public class AppTests
    {
        private readonly AppFixture app;

        /// <summary>
        /// xUnit builds a new instance for every test, so Reset runs before each one and no test
        /// starts on the screen where the previous one stopped.
        /// </summary>
        public AppTests(AppFixture fixture)
        {
            app = fixture;
            app.Reset();
        }

        /// <summary>
        /// Blocks on the database query and snapshots all stored messages, so callers can filter
        /// the array with LINQ.
        /// </summary>
        private static Message[] Rows() => DatabaseInstance.DB.GetMessageAsync().Result.ToArray();

        [Fact]
        public void StartShowsTheTranslatedLoginPageAndOpensTheDatabase()
        {
            app.UntilScreen("<Login>");
            // The screen is read on the UI thread through app.Main. An entry renders as
            // "[Username: ..." and the password label renders on a line of its own.
            Assert.Contains("[Username: ", app.Main(app.Host.Screen));
            Assert.Contains("  Password\n", app.Main(app.Host.Screen));
            Assert.True(File.Exists(Path.Combine(AppFixture.Dir, "data", "Messages.db3")));
        }

        [Fact]
        public void LoginAskedForStorageAndLocation()
        {
            // The test requests nothing itself, so Granted here has to come from the app's own
            // requests at start-up.
            Assert.Equal(PermissionStatus.Granted, CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage).Result);
            Assert.Equal(PermissionStatus.Granted, CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location).Result);
        }

        [Fact]
        public void LoginOpensTheBluetoothPageOrShowsWhyNot()
        {
            // The wrong password must give the "Other error" text. The same page is then reused,
            // and the username typed by Login stays in its entry, so only the password is retyped.
            app.Login(password: "wrong");
            app.UntilScreen("Other error", 20);
            app.Do("type Password skyhigh", "tap Login");
            AppFixture.Until(() => app.Main(() => app.Host.TopPage is BluetoothPage), 20);
        }

        [Fact]
        public void LoginWithNoServerShowsLoginErrorText()
        {
            // With the server stopped, the login gets up to 30 s to show the no-answer text. The
            // finally block restarts the server so later tests find it running.
            app.StopServer();
            try
            {
                app.Login();
                app.UntilScreen("No answer from the server", 30);
            }
            finally
            {
                app.StartServer();
            }
        }

        [Fact]
        public void RememberKeepsTheLoginForTheNextStartAndUntickedClearsIt()
        {
            // Logs in with Remember ticked; the next line waits until the Bluetooth page is on
            // top.
            app.Do("type Username pilot@balloons.test", "type Password skyhigh", "tick Remember", "tap Login");
            AppFixture.Until(() => app.Main(() => app.Host.TopPage is BluetoothPage), 20);
            // A fresh LoginPage that is sent Appearing stands for the next start, and it must fill
            // its entries with the stored login.
            var next = app.Main(() => { var page = new LoginPage(); page.SendAppearing(); return page; });
            Assert.Equal("pilot@balloons.test", next.FindByName<Entry>("Username").Text);
            Assert.Equal("skyhigh", next.FindByName<Entry>("Password").Text);
            string properties = Path.Combine(AppFixture.Dir, "data", "properties.json");
            // Until polls because the properties file may be written after the page has already
            // changed. The password comes back on the new page but never appears in
            // properties.json.
            AppFixture.Until(() => File.ReadAllText(properties).Contains("pilot@balloons.test"));
            Assert.DoesNotContain("skyhigh", File.ReadAllText(properties));

            app.Reset();
            // After Reset the page opens with the remembered login and Remember ticked, since
            // Login is tapped without typing. "tick Remember" therefore unticks it, and logging in
            // unticked leaves an empty username and an unticked box on the next start.
            app.Do("tick Remember", "tap Login");
            AppFixture.Until(() => app.Main(() => app.Host.TopPage is BluetoothPage), 20);
            next = app.Main(() => { var page = new LoginPage(); page.SendAppearing(); return page; });
            Assert.Equal("", next.FindByName<Entry>("Username").Text);
            Assert.False(next.FindByName<CheckBox>("Remember").IsChecked);
        }

        [Fact]
        public void BluetoothPageListsThePairedDevicesOrSaysThereIsNone()
        {
            // Each file in this directory is one paired device, named by its file name, and the
            // list renders each device as "- name".
            string bt = Environment.GetEnvironmentVariable("BALLOONS_BT_DIR");
            File.WriteAllText(Path.Combine(bt, "Tube-A"), "");
            app.ToBluetoothPage();
            app.UntilScreen("- Tube-A");

            string[] files = Directory.GetFiles(bt);
            // Points the list at a directory with no device files. The variable is restored in
            // finally so other tests keep their devices.
            Environment.SetEnvironmentVariable("BALLOONS_BT_DIR", Path.Combine(AppFixture.Dir, "none"));
            try
            {
                app.ToBluetoothPage();
                app.UntilScreen("There's no paired device!");
            }
            finally
            {
                Environment.SetEnvironmentVariable("BALLOONS_BT_DIR", bt);
            }
        }

        [Fact]
        public void PickingADeviceOpensTheMapAndAFailedConnectSaysSo()
        {
            // A device that works opens the map, where the Follow button shows.
            app.ToMap("Tube-B");
            app.UntilScreen("<Follow>");

            string gone = Path.Combine(Environment.GetEnvironmentVariable("BALLOONS_BT_DIR"), "Tube-Gone");
            File.WriteAllText(gone, "");
            // The device is listed first and its file deleted before it is picked, so connecting
            // fails. The app shows the message and stays on BluetoothPage.
            app.ToBluetoothPage();
            File.Delete(gone);
            app.Do("pick Tube-Gone");
            app.UntilScreen("Connection failed...");
            Assert.IsType<BluetoothPage>(app.Main(() => app.Host.TopPage));
        }

        [Fact]
        public void ReceiverLinesBecomeStoredMessagesAndMapPins()
        {
            // ToMap returns the file whose appended lines the app reads as receiver output.
            string tube = app.ToMap("Tube-C");
            // Proves the server answers before it is stopped. With the server stopped, the new
            // rows stay unsent (sent == 0).
            Assert.True(Network.UploadDataX(0, "[]", null).Result);
            app.StopServer();
            try
            {
                // Fields are separated by semicolons. A leading 0 gives foreign 0 and a leading 1
                // gives foreign 1, followed by the device id, with the short "0;41" line first.
                // Tracker 42's empty last field is stored as rssi 0, and "1;43;broken" yields no
                // row.
                File.AppendAllText(tube, "0;41\n0;41;101500;47.5;19.05;0;90;12.5;21.3;950.5;40;3.9;-70\n" +
                                         "1;42;101500;47.51;19.06;0;90;12.5;21.3;955.5;40;3.9;\n1;43;broken\n");
                // The own tracker's pin is titled "My balloon" with an altitude label. The other
                // tracker's pin has an empty title before its label.
                app.UntilScreen("pin My balloon \"Alt: 602");
                app.UntilScreen("pin  \"559");
                string screen = app.Main(app.Host.Screen);
                // Contains matches a prefix, so "19.0" also matches 19.05. Both a 500 m and a 1000
                // m circle are drawn around the own position.
                Assert.Contains("circle 500 m around 47.5 19.0", screen);
                Assert.Contains("circle 1000 m around 47.5 19.0", screen);
                Assert.Contains("<QNH: 1020.5>", screen);
                var rows = Rows();
                Assert.Contains(rows, m => m.deviceId == 41 && m.receiver == 41 && m.foreign == 0 && m.source == 1 && m.sent == 0 && m.pressure == 950.5f);
                Assert.Contains(rows, m => m.deviceId == 42 && m.foreign == 1 && m.rssi == 0);
                Assert.DoesNotContain(rows, m => m.deviceId == 43);

                // A newer line for device 42 moves its existing pin: the new position appears and
                // the old one is gone, instead of a second pin being added.
                File.AppendAllText(tube, "1;42;101501;47.52;19.07;0;90;12.5;21.3;955.5;40;3.9;-70\n");
                app.UntilScreen("at 47.52 19.07");
                Assert.DoesNotContain("at 47.51 19.06", app.Main(app.Host.Screen));
            }
            finally
            {
                app.StartServer();
            }
        }

        [Fact]
        public void TrackersNearbyColourTheMap()
        {
            string tube = app.ToMap("Tube-D");
            // Opening the menu and going back must return to the MapPage, and the tracker lines
            // below must still reach it.
            app.Do("tap Menu", "tap Back");
            AppFixture.Until(() => app.Main(() => app.Host.TopPage is MapPage));
            File.AppendAllText(tube, "0;51\n0;51;101500;47.6;19.1;0;90;12.5;21.3;950;40;3.9;-70\n");
            app.UntilScreen("pin My balloon");
            // Tracker 52 is 0.0002° of latitude (about 22 m) from tracker 51 at the same pressure.
            // That closeness must turn the map background to the alarm colour within 15 s.
            File.AppendAllText(tube, "1;52;101500;47.6002;19.1;0;90;12.5;21.3;950;40;3.9;-70\n");
            app.UntilScreen("background #C70039", 15);
        }

        [Fact]
        public void FollowTogglesOnBothMaps()
        {
            app.ToMap("Tube-E");
            // Follow flips the button text between "Follow" and "Not follow". This is checked on
            // the device map, then on the crew map opened from "Map view".
            app.Do("tap Follow");
            app.UntilScreen("<Not follow>");
            app.Do("tap Not follow");
            app.UntilScreen("<Follow>");

            app.ToBluetoothPage();
            app.Do("tap Map view");
            app.UntilScreen("<Follow>");
            app.Do("tap Follow");
            app.UntilScreen("<Not follow>");
        }

        [Fact]
        public void BackIsSwallowedOnTheBluetoothPageAndSleepClosesTheBleLink()
        {
            app.ToBluetoothPage();
            // Back on the Bluetooth page does nothing. Going to sleep must close the link opened
            // by BleTests.Connect, leaving ConnectedDevices empty.
            app.Do("back");
            Assert.IsType<BluetoothPage>(app.Main(() => app.Host.TopPage));

            BleTests.Connect("Tracker-Sleep", "");
            app.Do("sleep");
            Assert.Empty(Utilities.BluetoothHandler.ConnectedDevices);
        }

        [Fact]
        public void GaugesPageBackAsksAndYesClosesTheBleLink()
        {
            BleTests.Connect("Tracker-Gauges", "");
            app.ToBluetoothPage();
            // The gauges page is MainPage pushed modally, and back asks before leaving it.
            app.Main(() => App.Navigation.PushModalAsync(new MainPage()));
            AppFixture.Until(() => app.Main(() => app.Host.TopPage is MainPage));
            app.Do("back");
            app.UntilScreen("ALERT Back: Back to the Bluetooth devices?  <Yes> <No>");
            // "No" keeps the link. "Yes" closes it and returns to BluetoothPage; Until polls
            // because both happen after the answer.
            app.Do("answer No");
            Assert.NotEmpty(Utilities.BluetoothHandler.ConnectedDevices);
            app.Do("back", "answer Yes");
            AppFixture.Until(() => Utilities.BluetoothHandler.ConnectedDevices.Count == 0);
            AppFixture.Until(() => app.Main(() => app.Host.TopPage is BluetoothPage));
        }

        [Fact]
        public void CrewMapShowsThePhonesPositionAndStoresEachFix()
        {
            // A GPS line is latitude, longitude and altitude. The crew map pins it and draws a
            // 1000 m circle, and each fix is stored as source 2 under device id 7.
            File.WriteAllText(Environment.GetEnvironmentVariable("BALLOONS_GPS"), "47.7 19.2 150\n");
            app.ToBluetoothPage();
            app.Do("tap Map view");
            app.UntilScreen("pin My position \"Alt: 150 m\" at 47.7 19.2");
            Assert.Contains("circle 1000 m around 47.7 19.2", app.Main(app.Host.Screen));
            AppFixture.Until(() => Rows().Any(m => m.source == 2 && m.deviceId == 7 && m.lat == 47.7f && m.alt == 150), 20);

            // A tracker the server knows, at the same place and height: the crew map's alarm.
            float pressure = (float)(1020.5 / Math.Pow(1 + 150 * 0.0065 / 283.15, 5.257));
            // The pressure above inverts the barometric height formula with 1020.5 hPa and 283.15
            // K (10 °C), the QNH and temperature the sync test reads from Network, so it stands
            // for 150 m, the phone's height.
            var near = new Message { ID = 2, created = DateTime.Now, deviceId = 91, receiver = 91, lat = 47.7f, lon = 19.2f, pressure = pressure, source = 1 };
            // Put on the server as receiver 90; the test then waits for the alarm background on
            // the crew map.
            Assert.True(Network.UploadDataX(90, "[" + near.Serialize() + "]", null).Result);
            app.UntilScreen("background #C70039", 20);

            // Closed, it stops reading the GPS and storing fixes.
            app.Do("back");
            // The first pause lets a fix already in progress be stored. The count taken afterwards
            // must not grow during the second pause.
            System.Threading.Thread.Sleep(7000);
            int stored = Rows().Count(m => m.source == 2);
            System.Threading.Thread.Sleep(6000);
            Assert.Equal(stored, Rows().Count(m => m.source == 2));
        }

        [Fact]
        public void MenuExportsAndClearsTheDatabaseGoesBackAndExits()
        {
            app.ToBluetoothPage();
            // Export writes BalloonsDB.db3 to the downloads directory. Each "answer" dismisses the
            // alert that the menu action opened.
            app.Do("tap Menu", "tap Export DB");
            app.UntilScreen("ALERT Success: Database successfully exported");
            Assert.True(File.Exists(Path.Combine(AppFixture.Dir, "downloads", "BalloonsDB.db3")));
            app.Do("answer", "tap Clear DB");
            app.UntilScreen("ALERT Success: Database successfully cleared");
            // After Clear DB, only rows created within the last 2 s may remain.
            Assert.DoesNotContain(Rows(), m => m.created < DateTime.Now.AddSeconds(-2));
            app.Do("answer", "tap Back");
            AppFixture.Until(() => app.Main(() => app.Host.TopPage is BluetoothPage));

            bool closed = false;
            var close = Common.Closed;
            // Common.Closed is swapped for a flag so that Exit records the call instead of closing
            // the test host, and the original is put back in finally. Exit is tried from the
            // Bluetooth page menu and from the map menu.
            Common.Closed = () => closed = true;
            try
            {
                app.Do("tap Exit");
                Assert.True(closed);
                closed = false;
                app.ToMap("Tube-F");
                app.Do("tap Menu", "tap Exit");
                Assert.True(closed);
            }
            finally
            {
                Common.Closed = close;
            }
        }

        [Fact]
        public void SyncUploadsUnsentMessagesAndShowsWhatTheServerKnows()
        {
            app.ToMap("Tube-G");
            // Going back and picking the same device again reopens the map on it.
            app.Do("back", "pick Tube-G");
            AppFixture.Until(() => app.Main(() => app.Host.TopPage is MapPage));
            var own = new Message { created = DateTime.Now, deviceId = 61, receiver = 61, lat = 47.8f, lon = 19.3f, pressure = 950, source = 1 };
            // The own message is inserted unsent. Insert fills own.ID, which is then used to watch
            // its sent flag.
            DatabaseInstance.DB.Insert(own).Wait();
            long id = own.ID;
            var other = new Message { ID = 1, created = DateTime.Now, deviceId = 99, receiver = 99, lat = 47.9f, lon = 19.4f, pressure = 1000, source = 1 };
            System.Collections.Generic.List<Model.ExternalPos> seen = null;
            // The handler keeps only a position list that contains device 61, the own message
            // coming back from the server.
            ExternalPositions look = p => { if (p.Any(x => x.deviceId == 61)) seen = p; };
            Network.OnExternalPositions += look;
            try
            {
                Assert.True(Network.UploadDataX(99, "[" + other.Serialize() + "]", null).Result);
                // The app must upload the own message (sent becomes 1) and show the pin of
                // receiver 99, placed on the server directly.
                AppFixture.Until(() => DatabaseInstance.DB.GetMessageByIdAsync(id).Result.sent == 1, 20);
                app.UntilScreen("pin  \"99\" at 47.9");
                System.Threading.Thread.Sleep(500);
                // After a short pause the pin must still appear exactly once, so later syncs do
                // not add a duplicate.
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(app.Main(app.Host.Screen), "pin  \"99\" at"));
                Assert.Equal((1020.5f, 10f), (Network.CurrentQNH, Network.CurrentTmp));
                Assert.True(Network.UploadDataX(99, "[]", null).Result);
                // The own message comes back with latitude 47.8 after rounding (it was stored as
                // float 47.8f), source 1, and an altitude of 597.2 m derived from its pressure of
                // 950.
                var far = seen.Single(p => p.deviceId == 61);
                Assert.Equal((47.8, 1), (Math.Round(far.Latitude, 4), far.Source));
                Assert.Equal(597.2, far.Altitude, 1);
            }
            finally
            {
                Network.OnExternalPositions -= look;
            }
        }

        [Fact]
        public void FileHelperHandsOnToThePlatform()
        {
            // Local files go to the data directory under AppFixture.Dir, where Messages.db3 also
            // lives.
            Assert.Equal(Path.Combine(AppFixture.Dir, "data", "x.db3"), Utilities.FileHelper.GetLocalFilePath("x.db3"));
            Assert.True(Directory.Exists(Utilities.FileHelper.GetDocuments()));
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Balloons.Host;
using Xamarin.Forms;
using Xunit;

namespace Balloons.Tests
{
    /// <summary>
    /// The app as its host starts it, with its data in a folder of its own, and the tracking server
    /// stand-in on 127.0.0.1. Xamarin.Forms is process-wide, so every test that needs it shares one.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public static readonly string Dir = Directory.CreateTempSubdirectory("balloons-tests").FullName;
        public readonly int Port;
        private Process _server;
        public AppHost Host { get; }

        public AppFixture()
        {
            // Each Bluetooth page the tests open keeps a sync loop that sleeps on a pool thread.
            ThreadPool.SetMinThreads(64, 64);
            foreach (var (name, value) in new[] { ("XDG_DATA_HOME", "data"), ("BALLOONS_BT_DIR", "bt"), ("BALLOONS_BLE_DIR", "ble"), ("BALLOONS_DOWNLOADS", "downloads") })
                Environment.SetEnvironmentVariable(name, Directory.CreateDirectory(Path.Combine(Dir, value)).FullName);
            Environment.SetEnvironmentVariable("BALLOONS_GPS", Path.Combine(Dir, "gps.txt"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("BALLOONS_SERVER", $"http://127.0.0.1:{Port}/v1/");
            StartServer();
            Host = AppHost.Start();
        }

        public void StartServer()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Balloons.sln")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string config = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
            string server = Path.Combine(root, "stubs", "TrackingServer");
            _server = Process.Start(new ProcessStartInfo("dotnet",
                $"{server}/bin/{config}/net10.0/TrackingServer.dll --urls http://127.0.0.1:{Port} --users {server}/users.json --qnh 1020.5 --temperature 10")
            { RedirectStandardOutput = true });
            Until(() => { try { using (new TcpClient("127.0.0.1", Port)) return true; } catch (SocketException) { return false; } }, 30);
        }

        public void StopServer()
        {
            _server.Kill();
            _server.WaitForExit();
        }

        public T Main<T>(Func<T> func) => Host.Platform.Invoke(func);

        public void Main(Action action) => Host.Platform.Invoke(action);

        public static void Until(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException();
                Thread.Sleep(100);
            }
        }

        public void UntilScreen(string text, int seconds = 10)
        {
            try { Until(() => Main(Host.Screen).Contains(text), seconds); }
            catch (TimeoutException) { Assert.Fail($"no \"{text}\" on\n{Main(Host.Screen)}"); }
        }

        public void Do(params string[] commands)
        {
            foreach (var command in commands)
                Assert.Null(Host.Command(command));
        }

        /// <summary>Back to the login page with no alert open, as after a new start.</summary>
        public void Reset()
        {
            Main(() =>
            {
                while (Host.Alert != null)
                    Host.Command("answer");
            });
            // One page at a time, as the back button leaves them, so each gets its Disappearing.
            while (Main(() => App.Navigation.ModalStack.Count) > 0)
                Main(() => App.Navigation.PopModalAsync(false));
            Until(() => Main(() => Host.TopPage is UI.LoginPage));
        }

        public void Login(string email = "pilot@balloons.test", string password = "skyhigh")
        {
            Reset();
            Do("type Username " + email, "type Password " + password, "tap Login");
        }

        public void ToBluetoothPage()
        {
            Login();
            Until(() => Main(() => Host.TopPage is UI.BluetoothPage), 20);
        }

        /// <summary>A paired receiver whose lines the test appends; the map opened on it.</summary>
        public string ToMap(string device)
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("BALLOONS_BT_DIR"), device);
            File.WriteAllText(file, "");
            ToBluetoothPage();
            Do("pick " + device);
            Until(() => Main(() => Host.TopPage is UI.MapPage));
            return file;
        }

        public void Dispose() => StopServer();
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}

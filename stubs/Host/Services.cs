// Stand-ins for the app's platform services that the phone hands in through DependencyService:
// ICommon, IFileHelper and IBth (the paired Bluetooth serial devices: the files of the folder
// BALLOONS_BT_DIR, each named as its device, whose appended lines are what the receiver sends), the
// system resources, and Application.Properties kept in a file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Balloons.Utilities;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Balloons.Host
{
    public static class Folders
    {
        public static string AppData => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        public static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) is string v && v != "" ? v : fallback;
    }

    public class Common : ICommon
    {
        public static Action Closed;

        public string DownloadDirectory => Directory.CreateDirectory(Folders.Setting("BALLOONS_DOWNLOADS", Path.Combine(Folders.AppData, "Download"))).FullName;

        public string PhotoDirectory => Directory.CreateDirectory(Path.Combine(Folders.AppData, "Pictures")).FullName;

        public void Log(object str)
        {
            lock (this)
                File.AppendAllText(Path.Combine(Folders.AppData, "balloons.log"), $"{DateTime.Now:HH:mm:ss} {str}\n");
        }

        public void CloseApplication() => Closed?.Invoke();
    }

    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename) => Path.Combine(Folders.AppData, filename);

        public string GetDocuments() => Directory.CreateDirectory(Path.Combine(Folders.AppData, "Documents")).FullName;
    }

    public class Bth : IBth
    {
        private string _device;
        private CancellationTokenSource _reading;

        public event OnMessageReceived OnMessageReceived;

        private static string Folder => Folders.Setting("BALLOONS_BT_DIR", Path.Combine(Folders.AppData, "bluetooth"));

        public ObservableCollection<string> PairedDevices()
        {
            var names = Directory.Exists(Folder) ? Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(n => n) : Enumerable.Empty<string>();
            return new ObservableCollection<string>(names);
        }

        public Task<bool> Connect(string name)
        {
            try
            {
                using (File.Open(Path.Combine(Folder, name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    _device = Path.Combine(Folder, name);
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                return Task.FromResult(false);
            }
        }

        public void Start(int sleepTime, bool readAsCharArray = false)
        {
            Cancel();
            var reading = _reading = new CancellationTokenSource();
            var stream = new FileStream(_device, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            stream.Seek(0, SeekOrigin.End);
            Task.Run(async () =>
            {
                using (var reader = new StreamReader(stream))
                {
                    string pending = "";
                    while (!reading.IsCancellationRequested)
                    {
                        string text = await reader.ReadToEndAsync();
                        if (text.Length == 0)
                        {
                            await Task.Delay(sleepTime);
                            continue;
                        }
                        string[] lines = (pending + text).Split('\n');
                        pending = lines[lines.Length - 1];
                        foreach (string line in lines.Take(lines.Length - 1))
                            if (line.Trim().Length > 0 && !reading.IsCancellationRequested)
                                Device.BeginInvokeOnMainThread(() => OnMessageReceived?.Invoke(line.TrimEnd('\r')));
                    }
                }
            });
        }

        public void Cancel() => _reading?.Cancel();

        public void Disconnect()
        {
            Cancel();
            _device = null;
        }
    }

    public class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Gives an empty dictionary, so the Device.Styles entries that the platform providers of
        /// Xamarin.Forms supply are absent in this stub.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public class PropertiesStore : IDeserializer
    {
        private static string FilePath => Path.Combine(Folders.AppData, "properties.json");

        /// <summary>
        /// Kept as JSON read back by Newtonsoft.Json, so an int stored comes back as a long and
        /// other values as JSON types, unlike Xamarin.Forms, whose own store keeps the stored
        /// types.
        /// </summary>
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                : new Dictionary<string, object>();
            return Task.FromResult(properties);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }
}

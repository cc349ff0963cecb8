// Stand-in for Plugin.BLE, the phone's Bluetooth LE radio and the tracker at the other end. The devices
// in range are the files of the folder BALLOONS_BLE_DIR, each named as its device; a device's
// characteristic notifies the bytes of its file in 20-byte chunks, following what is appended, until
// updates stop or the device is disconnected.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
        {
            Characteristic = characteristic;
        }

        public ICharacteristic Characteristic { get; }
    }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    public enum ScanMode { Passive, LowPower, Balanced, LowLatency }

    public interface IBluetoothLE
    {
        IAdapter Adapter { get; }
    }

    public interface IAdapter
    {
        ScanMode ScanMode { get; set; }
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        IReadOnlyList<IDevice> ConnectedDevices { get; }
        Task StartScanningForDevicesAsync();
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device);
        Task DisconnectDeviceAsync(IDevice device);
    }

    public interface IDevice
    {
        string Name { get; }
        Task<IService> GetServiceAsync(Guid id);
    }

    public interface IService
    {
        IDevice Device { get; }
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    public interface ICharacteristic
    {
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        byte[] Value { get; }
        string StringValue { get; }
        Task StartUpdatesAsync();
        Task StopUpdatesAsync();
    }
}

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new Radio();

        private class Radio : IBluetoothLE
        {
            public IAdapter Adapter { get; } = new FolderAdapter();
        }

        private class FolderAdapter : IAdapter
        {
            private readonly List<IDevice> _connected = new List<IDevice>();

            public ScanMode ScanMode { get; set; }
            public event EventHandler<DeviceEventArgs> DeviceDiscovered;
            public IReadOnlyList<IDevice> ConnectedDevices => _connected.ToList();

            /// <summary>
            /// Discovery is over before this returns: each file raises DeviceDiscovered once, in
            /// name order, on the caller's thread, and ScanMode has no effect, unlike Plugin.BLE,
            /// which keeps scanning until its scan timeout or a stop.
            /// </summary>
            public Task StartScanningForDevicesAsync()
            {
                string dir = Environment.GetEnvironmentVariable("BALLOONS_BLE_DIR");
                if (Directory.Exists(dir))
                    foreach (string file in Directory.GetFiles(dir).OrderBy(f => f))
                        DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = new FileDevice(file) });
                return Task.CompletedTask;
            }

            public Task StopScanningForDevicesAsync() => Task.CompletedTask;

            public Task ConnectToDeviceAsync(IDevice device)
            {
                // A device whose file is gone throws IOException here, where Plugin.BLE throws its
                // own DeviceConnectionException.
                if (!File.Exists(((FileDevice)device).Path))
                    throw new IOException("Device not in range: " + device.Name);
                _connected.Add(device);
                return Task.CompletedTask;
            }

            public Task DisconnectDeviceAsync(IDevice device)
            {
                _connected.Remove(device);
                ((FileDevice)device).Characteristic.StopUpdatesAsync();
                return Task.CompletedTask;
            }
        }

        private class FileDevice : IDevice, IService
        {
            public FileDevice(string path)
            {
                Path = path;
                Characteristic = new FileCharacteristic(path);
            }

            public string Path { get; }
            public string Name => System.IO.Path.GetFileName(Path);
            public FileCharacteristic Characteristic { get; }
            public IDevice Device => this;

            /// <summary>
            /// Any Guid gives the device's one service, and below its one characteristic, where
            /// Plugin.BLE gives null for an id the device lacks.
            /// </summary>
            public Task<IService> GetServiceAsync(Guid id) => Task.FromResult<IService>(this);

            public Task<ICharacteristic> GetCharacteristicAsync(Guid id) => Task.FromResult<ICharacteristic>(Characteristic);
        }

        private class FileCharacteristic : ICharacteristic
        {
            private readonly string _path;
            private CancellationTokenSource _updates;

            public FileCharacteristic(string path)
            {
                _path = path;
            }

            public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
            public byte[] Value { get; private set; } = new byte[0];
            public string StringValue => Encoding.UTF8.GetString(Value);

            public Task StartUpdatesAsync()
            {
                _updates?.Cancel();
                var cancel = _updates = new CancellationTokenSource();
                Task.Run(async () =>
                {
                    using (var stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        var buffer = new byte[20];
                        while (!cancel.IsCancellationRequested)
                        {
                            int read = stream.Read(buffer, 0, buffer.Length);
                            if (read == 0)
                            {
                                await Task.Delay(100);
                                continue;
                            }
                            Value = buffer.Take(read).ToArray();
                            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
                        }
                    }
                });
                return Task.CompletedTask;
            }

            public Task StopUpdatesAsync()
            {
                _updates?.Cancel();
                return Task.CompletedTask;
            }
        }
    }
}

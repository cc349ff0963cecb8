/*
 * Wraps the Plugin.BLE adapter in shared static state for scanning, connecting and reading text
 * from one BLE characteristic. Initialize must run first, since every other member uses the
 * adapter it stores. Discovered devices are forwarded through BluetoothDeviceDiscovered, and after
 * ConnectToDevice, InitializeConnectedDevice attaches one of two parsers to the characteristic.
 * Both parsers rebuild messages that arrive split across notifications in the shared _message
 * buffer. One frames messages by braces and raises BluetoothMessageReceived; the other frames CRLF
 * lines of eight semicolon fields and raises BluetoothMessageReceivedOld.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Balloons.Model;

namespace Balloons.Utilities
{
    public static class BluetoothHandler
    {
        static readonly Guid[] _guids = { Guid.Parse("0000ffe1-0000-1000-8000-00805F9B34FB") }; // Original UUID 

        static readonly Guid _serviceUUID = Guid.Parse("0000ffe1-0000-1000-8000-00805F9B34FB"); // Tallezo UUID FFE1
        static readonly Guid _readUUID = Guid.Parse("00001101-0000-1000-8000-00805F9B34FB"); // read UUID

        /// <summary>
        /// Holds text from earlier notifications that belongs to a frame not yet complete; both
        /// parsers share it.
        /// </summary>
        private static string _message = string.Empty;
        private static Coordinate _coordinate = new Coordinate();

        public static bool Skipped { get; set; }

        private static IAdapter _adapter;
        private static IService _service;
        private static ICharacteristic _characteristic;

        /// <summary>
        /// Set by ValueUpdated once a CRLF has been seen, so text is only buffered from the start
        /// of a line onward.
        /// </summary>
        private static bool _recording;

        public static BluetoothMessageReceivedOld BluetoothMessageReceivedOld;
        public static BluetoothDeviceDiscovered BluetoothDeviceDiscovered;
        public static BluetoothMessageReceived BluetoothMessageReceived;

        public static IReadOnlyList<IDevice> ConnectedDevices => _adapter.ConnectedDevices;

        public static void Initialize()
        {
            _adapter = CrossBluetoothLE.Current.Adapter;
            _adapter.ScanMode = ScanMode.LowLatency;
            _adapter.DeviceDiscovered += DeviceDiscovered;
        }

        public static async Task StartDiscovery()
        {
            await _adapter.StartScanningForDevicesAsync();
        }

        public static async Task StopDiscovery()
        {
            await _adapter.StopScanningForDevicesAsync();
        }

        public static async Task ConnectToDevice(IDevice device)
        {
            await _adapter.ConnectToDeviceAsync(device);
        }

        private static void DeviceDiscovered(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs args)
        {
            BluetoothDeviceDiscovered?.Invoke(args.Device);
        }

        /// <summary>
        /// Looks up the service and characteristic by the GUIDs above and picks the parser by
        /// device name. Notifications start only after that, so no update arrives before a handler
        /// is attached.
        /// </summary>
        public static async Task InitializeConnectedDevice(IDevice device)
        {
            _service = await device.GetServiceAsync(_serviceUUID);

            _characteristic = await _service.GetCharacteristicAsync(_readUUID);

            if (device.Name == "GPS GYRO")
                _characteristic.ValueUpdated += ValueUpdatedTallezo;
            else
                _characteristic.ValueUpdated += ValueUpdated;
            
            await _characteristic.StartUpdatesAsync();
        }

        /// <summary>
        /// Chunks without '}' are appended to _message. On a chunk containing '}', the text up to
        /// it completes the frame, which is raised only if it starts with '{' and holds no second
        /// '{'. Example: the chunks "{12" then "34}{5" raise "{1234}" and leave "{5" in _message.
        /// </summary>
        private static void ValueUpdatedTallezo(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs e)
        {
            string data = e.Characteristic.StringValue;

            if (string.IsNullOrEmpty(data))
                return;

            int start = data.IndexOf("{");
            int end = data.IndexOf("}");

            if (start == -1 && end == -1 && _message != string.Empty) // в середине пакета
            {
                _message += data;
                return;
            }

            if (end != -1)
            {
                _message += data.Substring(0, end + 1);

                if (_message.Length == 0)
                {
                    _message = string.Empty;
                    return;
                }

                // A frame that does not start with '{' is not raised, and the code below replaces
                // _message, so the frame is discarded.
                if (_message[0] == '{')
                {
                    int count = 0;
                    for (int i = 0; i < _message.Length; i++)
                    {
                        if (_message[i] == '{')
                            count++;

                        // A second '{' means two frames ran together, so the whole buffer is
                        // dropped.
                        if (count > 1)
                        {
                            _message = string.Empty;
                            return;
                        }
                    }

                    BluetoothMessageReceived?.Invoke(_message);
                }

                // When text follows the closing brace, only the text from the next '{' onward is
                // kept as the start of the following frame.
                if (data[data.Length - 1] != '}')
                {
                    int next = data.IndexOf("{", end);
                    _message = next != -1 ? data.Substring(next) : string.Empty;
                    return;
                }

                _message = string.Empty;
            }
            else
            {
                _message += data;
            }
        }

        /// <summary>
        /// Text is ignored until the first CRLF is seen, so a line is never parsed from its middle.
        /// While recording, the text before the next CRLF completes the line. Exactly eight fields
        /// raise the event; any other count clears the buffer and waits for a new CRLF. Example:
        /// with an empty buffer, "1;2;3;4;5;6;7;8" followed by CRLF and "9" raises the eight fields
        /// and keeps "9".
        /// </summary>
        private static void ValueUpdated(object sender, Plugin.BLE.Abstractions.EventArgs.CharacteristicUpdatedEventArgs e)
        {
            string data = e.Characteristic.StringValue;

            int lineBreak = data.IndexOf("\r\n");

            // found
            if (_recording)
            {
                if (lineBreak == -1)
                {
                    _message += data;
                    return;
                }

                var parts = data.Split(new string[] { "\r\n" }, StringSplitOptions.None);

                if (parts.Length == 0)
                {
                    _message = string.Empty;
                    _recording = false;
                    return;
                }

                _message += parts[0];

                var rData = _message.Split(new char[] { ';' });

                if (rData.Length != 8)
                {
                    _message = string.Empty;
                    _recording = false;
                    return;
                }

                BluetoothMessageReceivedOld?.Invoke(rData, _coordinate);


                // What follows the last line break starts the next packet.
                _message = parts[parts.Length - 1];
            }
            // Not found yet
            else
            {
                if (lineBreak == data.Length - 2)
                {
                    _recording = true;
                    return;
                }

                if (lineBreak == -1)
                    return;

                // Drops everything up to and including the two-character CRLF and keeps the rest
                // as the start of the next line.
                _message = data.Remove(0, lineBreak + 2);
                _recording = true;
            }
        }

        /// <summary>
        /// Neither call is awaited, so this returns before updates stop or the device disconnects.
        /// Without a found service, no disconnect is attempted.
        /// </summary>
        public static void CloseConnection()
        {
            _characteristic?.StopUpdatesAsync();

            if (_service?.Device != null)
                CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(_service.Device);
        }
    }
}

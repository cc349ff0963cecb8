/*
 * Tests BluetoothHandler against fake BLE trackers, each one a file in the BALLOONS_BLE_DIR
 * directory whose contents become its notifications. Connect writes that file and sets up the
 * handler and its two callbacks once per process. It then drops any earlier link, scans, connects
 * and subscribes, and clears the packet lists just before connecting, so each test sees only its
 * own link. "GPS GYRO" packets reach BluetoothMessageReceived as whole JSON objects, while other
 * trackers reach BluetoothMessageReceivedOld as arrays of line fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Balloons.Utilities;
using Plugin.BLE.Abstractions.Contracts;
using Xunit;

namespace Balloons.Tests
{
    [Collection("app")]
    public class BleTests
    {
        /// <summary>
        /// Static, so Initialize runs and the callbacks are set only once for all tests in the
        /// process. The callbacks may run off the test thread, so each list is touched under its
        /// own lock.
        /// </summary>
        private static bool _initialized;
        private static readonly List<string> Packets = new List<string>();
        private static readonly List<string[]> OldPackets = new List<string[]>();

        /// <summary>An empty packet first ends whatever an earlier link left half read.</summary>
        private const string Flush = "{}";

        /// <summary>
        /// Copies the list under the lock and leaves out flush packets, so assertions can enumerate
        /// it while new packets keep arriving.
        /// </summary>
        private static List<string> Received { get { lock (Packets) return Packets.Where(p => p != Flush).ToList(); } }

        /// <summary>Scans for the tracker whose notifications are the given text, connects and subscribes.</summary>
        public static IDevice Connect(string name, string sends)
        {
            File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("BALLOONS_BLE_DIR"), name), sends);
            if (!_initialized)
            {
                BluetoothHandler.Initialize();
                BluetoothHandler.BluetoothMessageReceived = p => { lock (Packets) Packets.Add(p); };
                BluetoothHandler.BluetoothMessageReceivedOld = (d, c) => { lock (OldPackets) OldPackets.Add(d); };
                _initialized = true;
            }
            // Closing first means discovery and the connect below start with no earlier device
            // still linked.
            BluetoothHandler.CloseConnection();
            var found = new List<IDevice>();
            BluetoothHandler.BluetoothDeviceDiscovered = found.Add;
            BluetoothHandler.StartDiscovery().Wait();
            // Single throws unless the scan found exactly one device with this name.
            var device = found.Single(d => d.Name == name);
            lock (Packets) Packets.Clear();
            lock (OldPackets) OldPackets.Clear();
            BluetoothHandler.ConnectToDevice(device).Wait();
            BluetoothHandler.InitializeConnectedDevice(device).Wait();
            return device;
        }

        [Fact]
        public void GpsGyroPacketsArriveWholeAndInOrderAndCloseStopsThem()
        {
            const string a = "{\"lat\":47.1,\"lon\":19.1}", b = "{\"lat\":47.2,\"lon\":19.2}";
            // The flush comes first, then two objects, which must arrive as separate packets in
            // order.
            Connect("GPS GYRO", Flush + a + b);
            AppFixture.Until(() => Received.Count == 2);
            Assert.Equal(new[] { a, b }, Received);

            BluetoothHandler.CloseConnection();
            Assert.Empty(BluetoothHandler.ConnectedDevices);
            // After CloseConnection, text appended to the file must add nothing within 500 ms.
            File.AppendAllText(Path.Combine(Environment.GetEnvironmentVariable("BALLOONS_BLE_DIR"), "GPS GYRO"), a);
            System.Threading.Thread.Sleep(500);
            Assert.Equal(2, Received.Count);
        }

        [Fact]
        public void AStrayBraceDropsTheBrokenPacketOnly()
        {
            const string a = "{\"lat\":47.1,\"lon\":19.1}", b = "{\"lat\":47.2,\"lon\":19.2}", last = "{\"lat\":47.5,\"lon\":19.5}";
            // The fragment is cut off by a new "{". No received packet may contain two braces,
            // which would mean the fragment was glued to the next object, and packets must still
            // reach last.
            Connect("GPS GYRO", Flush + a + b + "{\"lat\":4" + "{\"lat\":47.3,\"lon\":19.3}{\"lat\":47.4,\"lon\":19.4}" + last);
            AppFixture.Until(() => Packets.Contains(last));
            Assert.Equal(new[] { a, b }, Received.Take(2));
            Assert.All(Received, p => Assert.Single(p, '{'));
        }

        [Fact]
        public void OtherTrackersSendLineFramedPacketsOfEightFields()
        {
            // Seven lines of eight semicolon-separated fields, each ending in CRLF and starting
            // with its index 0 to 6.
            string stream = string.Concat(Enumerable.Range(0, 7).Select(i => $"{i};47.5{i};19.05;950;21;40;3.9;-70\r\n"));
            Connect("Tracker-1", stream);
            AppFixture.Until(() => OldPackets.Any(p => p[0] == "6"));
            var firsts = OldPackets.Select(p => int.Parse(p[0])).ToList();
            // The indices must be consecutive from the first one seen up to 6. The first may be 0,
            // 1 or 2, because the start of the stream can be lost while the framing is found.
            Assert.Equal(Enumerable.Range(firsts[0], 7 - firsts[0]), firsts);
            Assert.True(firsts[0] <= 2);
            Assert.All(OldPackets, p => Assert.Equal(8, p.Length));

            // Line breaks that open or close a 20-byte chunk: packet 2 ends where chunk 3 begins,
            // packets 3 and 4 end with chunks 4 and 5 (the first line only sets the framing).
            string Line(int id, int length) => $"{id};" + new string('4', length - 16) + ";1;9;2;4;3;7\r\n";
            Connect("Tracker-2", new string('x', 18) + "\r\n" + Line(1, 22) + Line(2, 20) + Line(3, 38) + Line(4, 20) + Line(5, 22) + Line(6, 22));
            AppFixture.Until(() => OldPackets.Any(p => p[0] == "6"));
            // Packet 1 may be lost while the framing is found, but packets 2 to 6 must all arrive
            // in order.
            Assert.Equal(new[] { 2, 3, 4, 5, 6 }, OldPackets.Select(p => int.Parse(p[0])).Where(i => i >= 2));
        }
    }
}

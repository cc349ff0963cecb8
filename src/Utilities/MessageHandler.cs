/*
 * Turns each raw text line received through the IBth service into a Database.Message and raises
 * OnMessageParsed with it. Lines are split on semicolons. The first line whose field 0 is "0"
 * fixes the receiver number, and until that happens every line yields null. Once a receiver is
 * known, the fields are parsed into a message and altitude is derived from pressure and
 * Network.CurrentQNH. Messages with nonzero coordinates are inserted into the database before
 * being returned.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Balloons.Utilities
{
    public class MessageHandler
    {
        private List<Database.Message> _syncMessages;
        private CancellationTokenSource _ct { get; set; }
        private int _sleepTime = 5000;
        private IBth _bthandler;
        private ICommon _common;

        private int _receiver;

        public event OnMessageParsed OnMessageParsed;

        public MessageHandler()
        {
            _receiver = 0;

            _common = Xamarin.Forms.DependencyService.Get<ICommon>();
            _bthandler = Xamarin.Forms.DependencyService.Get<IBth>();
            _bthandler.OnMessageReceived += OnMessageReceived;
        }

        private async void OnMessageReceived(string msg)
        {
            Database.Message message = await ParseMessage(msg);
            // The event fires even when parsing returned null, so subscribers must handle a null
            // message.
            OnMessageParsed?.Invoke(message);
        }

        private async Task<Database.Message> ParseMessage(string rawMessage)
        {
            _common.Log(rawMessage);
            string[] splitted = rawMessage.Split(';');
            if (splitted[0] == "0" && _receiver == 0 && splitted.Length > 1)
            {
                // A failed parse leaves _receiver at 0, so a later "0" line can try again; once it
                // is set, it is never overwritten.
                Int32.TryParse(splitted[1], out _receiver);
            }

            if (_receiver > 0)
            {
                long secondsSinceUnixEpoch = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                Database.Message currentMessage = null;

                try
                {
                    // The ID is the device field followed by the current Unix seconds as text; for
                    // example, device 42 at 1000 seconds gives 421000.
                    long newRowId = Convert.ToInt64(splitted[1] + secondsSinceUnixEpoch.ToString());
                    float pressure = float.Parse(splitted[9], System.Globalization.CultureInfo.InvariantCulture);
                    double nominalPressure = 1013.25;
                    double heightUnitMultiplier = 8.6f;
                    // Both terms share the 8.6 factor, so altitude reduces to (CurrentQNH -
                    // pressure) * 8.6; with a QNH of 1013.25 and a pressure of 1003.25, it is 86.
                    double compensatedQNH = (Network.CurrentQNH - nominalPressure) * heightUnitMultiplier;
                    double altitude = (nominalPressure - pressure) * heightUnitMultiplier + compensatedQNH;

                    currentMessage = new Database.Message
                    {
                        ID = newRowId,
                        created = DateTime.Now,
                        deviceId = Int32.Parse(splitted[1]),
                        timestamp = splitted[2],
                        lat = float.Parse(splitted[3], System.Globalization.CultureInfo.InvariantCulture),
                        lon = float.Parse(splitted[4], System.Globalization.CultureInfo.InvariantCulture),
                        alt = (float)altitude,
                        track = Int32.Parse(splitted[6]),
                        speed = float.Parse(splitted[7], System.Globalization.CultureInfo.InvariantCulture),
                        temperature = float.Parse(splitted[8], System.Globalization.CultureInfo.InvariantCulture),
                        pressure = float.Parse(splitted[9], System.Globalization.CultureInfo.InvariantCulture),
                        humidity = float.Parse(splitted[10], System.Globalization.CultureInfo.InvariantCulture),
                        battery = float.Parse(splitted[11], System.Globalization.CultureInfo.InvariantCulture),
                        rssi = splitted[12] == "" ? 0 : Int32.Parse(splitted[12]),
                        raw = rawMessage,
                        receiver = _receiver,
                        foreign = Int32.Parse(splitted[0]),
                        source = (int)MessageSource.Bluetooth,
                        sent = (int)MessageUploadStatus.NotUploaded
                    };
                }
                catch (Exception ex)
                {
                    // Any missing field or unparsable value lands here, which leaves
                    // currentMessage null, so nothing is stored and null is returned.
                    _common.Log(ex.Message);
                }

                // Messages with a latitude or longitude of exactly 0 are still returned but are
                // not stored.
                if (currentMessage != null && currentMessage.lat != 0 && currentMessage.lon != 0)
                {
                    await Database.DatabaseInstance.DB.Insert(currentMessage);
                }

                return currentMessage;
            }
            return null;
        }
    }
}

/*
 * Tracks one device's map pin and the time it last moved. The constructor adds the pin to the
 * shared static Map, so Map must be assigned before any PinHolder is created; CheckLastUpdate
 * removes it again once it goes stale.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;

namespace Balloons.Model
{
    public class PinHolder
    {
        public int DeviceId { get; set; }
        public DateTime LastUpdate { get; set; }
        public Pin Pin { get; set; }
        public int Distance { get; set; }
        public static Xamarin.Forms.GoogleMaps.Map Map;
        public PinHolder(int deviceId, Pin pin, int distance)
        {
            DeviceId = deviceId;
            LastUpdate = DateTime.Now;
            Pin = pin;
            Distance = distance;
            Map.Pins.Add(pin);

        }

        public void UpdatePin(Position position, string altitude, int distance)
        {
            Pin.Position = position;
            // For an altitude string of 1200 the label reads "Alt: 1200 m".
            Pin.Label = "Alt: " + altitude + " m";
            LastUpdate = DateTime.Now;
            Distance = distance;
        }

        public bool CheckLastUpdate()
        {
            // A pin updated within the last minute stays; an older pin is removed from the map and
            // false is returned.
            if (LastUpdate > DateTime.Now - new TimeSpan(0, 1, 0)) return true;
            else
            {
                Map.Pins.Remove(Pin);
                return false;
            }
        }
    }
}

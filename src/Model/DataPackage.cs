/*
 * Holds one telemetry reading as observable properties, each set through ViewModelBase.Set and
 * serialized under a short JSON key. The values come from one of two sources picked by
 * DataPackageType: in Bluetooth mode callers push JSON into Update, while in Device mode the
 * instance subscribes to the static DeviceHandler.OnLocationUpdate event and copies the phone's
 * position in. The constructor and SwitchType both route to InitializeBluetooth or
 * InitializeDevice, which remove or add that subscription. After each phone location is applied,
 * OnLocationUpdated is raised on the main thread.
 */
using System;
using Balloons.Utilities;
using Xamarin.Forms.GoogleMaps;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Newtonsoft.Json;
using Balloons.ViewModels;

namespace Balloons.Model
{
    public class DataPackage : ViewModelBase
    {
        /// <summary>
        /// Changed only by the constructor and SwitchType, which also adjust the DeviceHandler
        /// subscription to match.
        /// </summary>
        public DataPackageType Type { get; private set; }

        private string _trackerID;
        [JsonProperty(PropertyName = "device")]
        public string TrackerID
        {
            get => _trackerID;
            set => Set<string>(this, ref _trackerID, value);
        }

        public string _dateTime;
        [JsonProperty(PropertyName = "t")]
        public string DateTime
        {
            get => _dateTime;
            set => Set<string>(this, ref _dateTime, value);
        }

        private double _latitude;
        [JsonProperty(PropertyName = "lat")]
        public double Latitude
        {
            get => _latitude;
            set => Set<double>(this, ref _latitude, value);
        }

        private double _longitude;
        [JsonProperty(PropertyName = "lon")]
        public double Longitude
        {
            get => _longitude;
            set => Set<double>(this, ref _longitude, value);
        }

        private double _altitude;
        [JsonProperty(PropertyName = "alt")]
        public double Altitude
        {
            get => _altitude;
            set => Set<double>(this, ref _altitude, value);
        }

        private double _rotation;
        [JsonProperty(PropertyName = "track")]
        public double Rotation
        {
            get => _rotation;
            set => Set<double>(this, ref _rotation, value);
        }

        private double _speed;
        [JsonProperty(PropertyName = "speed")]
        public double Speed
        {
            get => _speed;
            set => Set<double>(this, ref _speed, value);
        }
        private double _temperature;
        [JsonProperty(PropertyName = "tem")]
        public double Temperature
        {
            get => _temperature;
            set => Set<double>(this, ref _temperature, value);
        }

        private double _pressure;
        [JsonProperty(PropertyName = "pre")]
        public double Pressure
        {
            get => _pressure;
            set => Set<double>(this, ref _pressure, value);
        }

        private double _humidity;
        [JsonProperty(PropertyName = "hum")]
        public double Humidity
        {
            get => _humidity;
            set => Set<double>(this, ref _humidity, value);
        }

        private int _voltage;
        [JsonProperty(PropertyName = "vol")]
        public int Voltage
        {
            get => _voltage;
            set => Set<int>(this, ref _voltage, value);
        }

        private int _rssi;
        [JsonProperty(PropertyName = "rssi")]
        public int RSSI
        {
            get => _rssi;
            set => Set<int>(this, ref _rssi, value);
        }

        private Coordinate _coordinate = new Coordinate();

        /// <summary>
        /// Built fresh on every read from the current values, in longitude, latitude, altitude
        /// order.
        /// </summary>
        [JsonIgnore]
        public Coordinate AsCoordinate => new Coordinate(Longitude, Latitude, Altitude);
        /// <summary>
        /// Takes latitude first, unlike AsCoordinate.
        /// </summary>
        [JsonIgnore]
        public Position AsPosition => new Position(Latitude, Longitude);

        /// <summary>
        /// Unlike SwitchType, this runs the matching initializer without comparing against a
        /// previous type.
        /// </summary>
        public DataPackage(DataPackageType type)
        {
            Type = type;
            switch (type)
            {
                case DataPackageType.Bluetooth:
                    InitializeBluetooth();
                    break;
                case DataPackageType.Device:
                    InitializeDevice();
                    break;
            }
        }

        public void SwitchType(DataPackageType type)
        {
            // Returning early keeps a repeated call from reapplying the last location and raising
            // OnLocationUpdated again.
            if (type == Type) return;
            Type = type;
            switch (type)
            {
                case DataPackageType.Bluetooth:
                    InitializeBluetooth();
                    break;
                case DataPackageType.Device:
                    InitializeDevice();
                    break;
            }
        }

        /// <summary>
        /// Detaching stops phone positions from overwriting values that now come from Update;
        /// removing a handler that was never attached does nothing.
        /// </summary>
        private void InitializeBluetooth()
        {
            DeviceHandler.OnLocationUpdate -= OnLocationUpdate;
        }

        /// <summary>
        /// Copies field by field from a temporary instance so this object raises change
        /// notifications instead of being replaced. A key missing from the JSON leaves the
        /// temporary's default, null or 0, which then overwrites the current value. Type is not
        /// copied.
        /// </summary>
        public void Update(string json)
        {
            var temp = Deserialize(json);

            TrackerID = temp.TrackerID;
            DateTime = temp.DateTime;
            Latitude = temp.Latitude;
            Longitude = temp.Longitude;
            Altitude = temp.Altitude;
            Rotation = temp.Rotation;
            Speed = temp.Speed;
            Temperature = temp.Temperature;
            Pressure = temp.Pressure;
            Humidity = temp.Humidity;
            Voltage = temp.Voltage;
            RSSI = temp.RSSI;

        }
        public event OnLocationUpdated OnLocationUpdated;
        private void InitializeDevice()
        {
            // Initialize runs only while the Initialized flag is false.
            if (!DeviceHandler.Initialized) DeviceHandler.Initialize();
            // Applies the last known location at once so values show before the next update
            // arrives; a null location is ignored.
            OnLocationUpdate(DeviceHandler.LastLocation);
            // Removing before adding keeps a single subscription even when InitializeDevice runs
            // more than once.
            DeviceHandler.OnLocationUpdate -= OnLocationUpdate;
            DeviceHandler.OnLocationUpdate += OnLocationUpdate;
        }

        private void OnLocationUpdate(Xamarin.Essentials.Location location)
        {
            // No fix yet (the phone has no last known position).
            if (location == null) return;

            Longitude = location.Longitude;
            Latitude = location.Latitude;
            // A missing altitude reads as 0.
            Altitude = location.Altitude != null ? (double)location.Altitude : 0;
            // Speed is scaled by 1.94, e.g. 5 becomes 9.7; a missing speed reads as 0.
            Speed = location.Speed != null ? (double)location.Speed * 1.94 : 0;
   

            // Queued to the main thread, so subscribers run there and this method returns before
            // they do.
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                InvokeOnLocationUpdated();
            });
        }

        /// <summary>
        /// Protected so derived types can raise the event too.
        /// </summary>
        protected void InvokeOnLocationUpdated()
        {
            OnLocationUpdated?.Invoke();
        }

        public static DataPackage Deserialize(string json)
        {
            // Maps the short JSON keys, such as lat and tem, through the JsonProperty attributes.
            return JsonConvert.DeserializeObject<DataPackage>(json);
        }
    }
}

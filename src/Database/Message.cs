/*
 * Defines one SQLite row of telemetry, keyed by an auto-incrementing ID, whose JSON form is
 * produced by Serialize.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace Balloons.Database
{

    public class Message : ISerializable
    {
        [PrimaryKey, AutoIncrement]
        public long ID { get; set; }
        public DateTime created { get; set; }
        public int deviceId { get; set; }
        public string timestamp { get; set; }
        public float lat { get; set; }
        public float lon { get; set; }
        public float alt { get; set; }
        public int track { get; set; }
        public float speed { get; set; }
        public float temperature { get; set; }
        public float pressure { get; set; }
        public float humidity { get; set; }
        public float battery { get; set; }
        public int receiver { get; set; }
        public float rssi { get; set; }
        public string raw { get; set; }
        /// <summary>
        /// Zero marks a row not yet synced; GetMessageForSync selects only rows holding 0.
        /// </summary>
        public int sent { get; set; }

        public int foreign { get; set; }
        public int source { get; set; }
        public string Serialize()
        {
            // Newtonsoft uses the property names exactly as written, such as deviceId and lat, as
            // the JSON keys.
            return JsonConvert.SerializeObject(this);
        }
    }
}

/*
 * Holds a longitude, latitude and altitude point for the map and derives a course over ground from
 * successive fixes. CalculateCOG keeps state: each call takes the heading of the vector between
 * the stored position and the new fix, then overwrites the stored position, so fixes must be
 * passed in the order they arrive. Arithmetic and equality use only longitude and latitude.
 */
using System;
using Balloons.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;

namespace Balloons.Model
{
    public class Coordinate
    {
        /// <summary>
        /// Returns a fresh instance on every access, so CalculateCOG changing one copy never alters
        /// later reads of Zero.
        /// </summary>
        public static Coordinate Zero => new Coordinate(0, 0, 0);

        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Altitude { get; set; }

        public double Magnitude => Math.Sqrt(Longitude * Longitude + Latitude * Latitude);
        public Position AsPosition => new Position(Latitude, Longitude);

        public Coordinate()
        {
        }

        public Coordinate(double longitude, double latitude, double altitude)
        {
            Longitude = longitude;
            Latitude = latitude;
            Altitude = altitude;
        }

        public Coordinate(Location location, double altitude)
        {
            Longitude = location.Longitude;
            Latitude = location.Latitude;
            Altitude = altitude;
        }
        
        // Course over ground
        public int? CalculateCOG(double longitude, double latitude)
        {
            // A stored 0,0 counts as no previous fix, so the first call only records the position
            // and returns null, as would any fix lying exactly at 0,0.
            if (Longitude == 0 && Latitude == 0)
            {
                Longitude = longitude;
                Latitude = latitude;
                return null;
            }

            var vector = new Coordinate(longitude, latitude, 0)
                .Vector(this)
                .Normalize();

            // Atan2 takes latitude as y and longitude as x, giving degrees counterclockwise from
            // east in -180..180; a vector of (0, 1) yields 90, and the int cast truncates 45.9 to
            // 45.
            var ret = Math.Atan2(vector.Latitude, vector.Longitude) * (180 / Math.PI);

            // The next course is measured from this position.
            Longitude = longitude;
            Latitude = latitude;

            return (int)ret;
        }

        public static bool operator ==(Coordinate a, Coordinate b)
        {
            // Compares exact latitude and longitude doubles and ignores altitude, while Equals and
            // GetHashCode stay reference-based.
            if (a is null || b is null) return ReferenceEquals(a, b);
            return a.Latitude == b.Latitude && a.Longitude == b.Longitude;
        }

        public static bool operator !=(Coordinate a, Coordinate b)
        {
            if (a is null || b is null) return !ReferenceEquals(a, b);
            return a.Latitude != b.Latitude || a.Longitude != b.Longitude;
        }

        public static Coordinate operator *(Coordinate c, double d)
        {
            return new Coordinate(c.Longitude * d, c.Latitude * d, 0);
        }

        public static Coordinate operator /(Coordinate c, double d)
        {
            return new Coordinate(c.Longitude / d, c.Latitude / d, 0);
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

/*
 * Extension helpers for Coordinate arithmetic, for turning JSON field text into typed values with
 * fixed fallbacks, and for swapping characters through a lookup table.
 */
using Balloons.Database;
using Balloons.Model;
using System;
using System.Text;

namespace Balloons.Utilities
{
    public static class Extensions
    {
        /// <summary>
        /// Subtracts c2 from c1 and passes the longitude difference, latitude difference and 0.0 to
        /// the Coordinate constructor.
        /// </summary>
        public static Coordinate Vector(this Coordinate c1, Coordinate c2) => new Coordinate(c1.Longitude - c2.Longitude, c1.Latitude - c2.Latitude, 0.0);

        public static Coordinate Normalize(this Coordinate c)
        {
            double magnitude = c.Magnitude;
            // A near-zero vector returns Coordinate.Zero instead of being divided by its
            // magnitude.
            if (magnitude > 1E-05f)
                return c / magnitude;
            return Coordinate.Zero;
        }

        public static string ParseStrFromJSON(this string str)
        {
            // The literal text null and empty input both become an empty string; any other string
            // comes back unchanged.
            if (str == "null" || string.IsNullOrEmpty(str))
                return string.Empty;
            return str;
        }

        public static double ParseDoubleFromJSON(this string str)
        {
            if (str == "null" || string.IsNullOrEmpty(str))
                return 0.0;

            // Parses with the current culture; unparsable text gives 0.0.
            if (double.TryParse(str, out var result))
                return result;

            return 0.0;
        }

        public static float ParseFloatFromJSON(this string str)
        {
            if (str == "null" || string.IsNullOrEmpty(str))
                return 0.0f;

            // Commas become dots and parsing uses the invariant culture, so "1,5" and "1.5" both
            // give 1.5.
            str = str.Replace(',', '.');

            if (float.TryParse(str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var result))
                return result;

            return 0.0f;
        }

        public static int ParseIntFromJSON(this string str)
        {
            if (str == "null" || string.IsNullOrEmpty(str))
                return 0;

            if (int.TryParse(str, out var result))
                return result;

            return 0;
        }

        public static long ParseLongFromJSON(this string str)
        {
            if (str == "null" || string.IsNullOrEmpty(str))
                return 0;

            if (long.TryParse(str, out var result))
                return result;

            return 0;
        }

        public static DateTime ParseDateTimeFromJSON(this string str)
        {
            // Missing or unparsable text gives a fixed fallback DateTime instead of failing.
            if (str == "null" || string.IsNullOrEmpty(str))
                return new DateTime(1990, 1, 1);

            if (DateTime.TryParse(str, out var result))
                return result;

            return new DateTime(1990, 1, 1);
        }

        /// <summary>
        /// Each character is replaced by to[j] for the first j where from[j] matches, and is copied
        /// otherwise. For example, "a-b" with from {'-'} and to {'_'} gives "a_b". Arrays of
        /// unequal length give null, and an empty from gives an empty string because the inner loop
        /// never appends.
        /// </summary>
        public static string MassReplaceChar(this string str, char[] from, char[] to)
        {
            if (from.Length != to.Length)
                return null;

            var result = new StringBuilder();

            for (int i = 0; i < str.Length; i++)
            {
                for (int j = 0; j < from.Length; j++)
                {
                    if (str[i] == from[j])
                    {
                        result.Append(to[j]);
                        break;
                    }
                    else if (j == from.Length - 1)
                    {
                        result.Append(str[i]);
                    }
                }
            }

            return result.ToString();
        }
    }
}

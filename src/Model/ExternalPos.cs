/*
 * Holds one external device's position and source as plain fields.
 */
namespace Balloons.Model
{
    public class ExternalPos
    {
        public int deviceId;
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public int Source;
    }
}

/*
 * Names the two data sources and declares the location-updated callback.
 */
namespace Balloons.Model
{
    public enum DataPackageType
    {
        Bluetooth,
        Device
    }

    public delegate void OnLocationUpdated();
}

// Stand-in for Xamarin.Forms.GoogleMaps, the map renderer: a Map view that holds its pins, circles and
// the region last moved to. Nothing is drawn; the host shows what the map holds as text.
using System.Collections.ObjectModel;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType { Street, Satellite, Hybrid, None }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public override string ToString() => $"{Latitude:0.######} {Longitude:0.######}";
    }

    public struct Distance
    {
        public double Meters { get; private set; }

        public static Distance FromMeters(double meters) => new Distance { Meters = meters };
    }

    public sealed class MapSpan
    {
        public Position Center { get; private set; }
        public Distance Radius { get; private set; }

        /// <summary>
        /// Only the center and radius are kept; the latitude and longitude spans that
        /// Xamarin.Forms.GoogleMaps derives from the radius are absent in this stub.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan { Center = center, Radius = radius };
    }

    public sealed class BitmapDescriptor
    {
        public string Name { get; set; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string name) => new BitmapDescriptor { Name = name };
    }

    public class Pin
    {
        public string Label { get; set; }
        public string Address { get; set; }
        public Point Anchor { get; set; }
        public BitmapDescriptor Icon { get; set; }
        public Position Position { get; set; }
        public int ZIndex { get; set; }
    }

    public class Circle
    {
        public float StrokeWidth { get; set; }
        public Color StrokeColor { get; set; }
        public Color FillColor { get; set; }
        public Position Center { get; set; }
        public Distance Radius { get; set; }
    }

    public class Map : View
    {
        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public ObservableCollection<Circle> Circles { get; } = new ObservableCollection<Circle>();
        public MapSpan Region { get; private set; }
        public MapType MapType { get; set; }
        public bool IsShowingUser { get; set; }
        public bool MyLocationEnabled { get; set; }

        /// <summary>
        /// The animate flag is ignored and nothing moves on screen; the span is only stored.
        /// </summary>
        public void MoveToRegion(MapSpan region, bool animate = true)
        {
            Region = region;
        }
    }
}

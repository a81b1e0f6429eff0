// Stands in for the Xamarin.Forms.Maps package (with Xamarin.Forms.Maps.Android's FormsMaps.Init):
// the map view and its region.
using Android.App;
using Android.OS;

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>
        /// Does nothing here, unlike Xamarin.Forms.Maps, whose Init sets up the map renderers.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public struct Distance
    {
        public double Meters { get; private set; }

        public static Distance FromKilometers(double kilometers)
        {
            return new Distance { Meters = kilometers * 1000 };
        }
    }

    public class MapSpan
    {
        public Position Center { get; private set; }
        public Distance Radius { get; private set; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan { Center = center, Radius = radius };
        }
    }

    public class Map : View
    {
        public Map(MapSpan region)
        {
            VisibleRegion = region;
        }

        public MapSpan VisibleRegion { get; private set; }
        public MapType MapType { get; set; }
        public bool IsShowingUser { get; set; }
        public bool HasZoomEnabled { get; set; } = true;
        public bool HasScrollEnabled { get; set; } = true;
    }
}

// Stand-in for Xamarin.Forms.Maps: a map is a plain view that keeps its pins and region. Reverse geocoding
// needs an online service, so Geocoder finds no address (an empty list).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
    }
}

namespace Xamarin.Forms.Maps
{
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

        public static Distance FromKilometers(double kilometers) => new Distance { Meters = kilometers * 1000 };
    }

    public class MapSpan
    {
        public Position Center { get; private set; }
        public Distance Radius { get; private set; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan { Center = center, Radius = radius };
    }

    public class Pin
    {
        public string Label { get; set; }
        public Position Position { get; set; }
    }

    public class Map : View
    {
        public IList<Pin> Pins { get; } = new List<Pin>();
        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// Sets VisibleRegion at once; in Xamarin.Forms.Maps the renderer moves the shown map, and
        /// VisibleRegion follows once it has moved.
        /// </summary>
        public void MoveToRegion(MapSpan region) => VisibleRegion = region;
    }

    public class Geocoder
    {
        public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position) => Task.FromResult(Enumerable.Empty<string>());
    }
}

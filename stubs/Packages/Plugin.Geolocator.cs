// Stand-in for Plugin.Geolocator (Xam.Plugin.Geolocator): the GPS fix comes from StandIn.DeviceSettings;
// with no fix the request times out as the real one does (a TaskCanceledException), without the wait.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public class CrossGeolocator
    {
        public static CrossGeolocator Current { get; } = new CrossGeolocator();

        public double DesiredAccuracy { get; set; }

        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            if (!StandIn.DeviceSettings.TryGetPosition(out var latitude, out var longitude))
                return Task.FromCanceled<Position>(new CancellationToken(true));
            return Task.FromResult(new Position { Latitude = latitude, Longitude = longitude });
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}

// Stand-in for the Windows Runtime's Windows.Devices.Geolocation: the device is not here. The fix comes from the
// environment setting GEOPOSITION="latitude,longitude", read at each call; without it there is no fix, as with
// location turned off.
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Windows.Devices.Geolocation
{
    public sealed class Geolocator
    {
        public uint? DesiredAccuracyInMeters { get; set; }

        public Task<Geoposition> GetGeopositionAsync(TimeSpan maximumAge, TimeSpan timeout)
        {
            string fix = Environment.GetEnvironmentVariable("GEOPOSITION");
            if (string.IsNullOrEmpty(fix))
            {
                return Task.FromException<Geoposition>(new UnauthorizedAccessException("Location is off: GEOPOSITION is not set."));
            }
            string[] parts = fix.Split(',');
            var coordinate = new Geocoordinate(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
            return Task.FromResult(new Geoposition(coordinate));
        }
    }

    public sealed class Geoposition
    {
        internal Geoposition(Geocoordinate coordinate)
        {
            Coordinate = coordinate;
        }

        public Geocoordinate Coordinate { get; }
    }

    public sealed class Geocoordinate
    {
        internal Geocoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }
}

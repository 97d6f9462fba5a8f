// Stand-in for Xamarin.Essentials' Geolocation (the phone's GPS, a device; the served package only
// throws on this target). The host sets the phone's position through Position; null means that
// location is turned off. Only the members that the app's code uses.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        /// <summary>The phone's current position, set by the host; null while location is off.</summary>
        public static Location Position { get; set; }

        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var position = Position;
            if (position == null)
                throw new FeatureNotEnabledException("Location is turned off.");
            return Task.FromResult(position);
        }
    }

    public enum GeolocationAccuracy
    {
        Default,
        Medium
    }

    public class GeolocationRequest
    {
        public GeolocationRequest()
        {
        }

        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class FeatureNotSupportedException : Exception
    {
    }

    public class FeatureNotEnabledException : Exception
    {
        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }

    public class PermissionException : Exception
    {
    }
}

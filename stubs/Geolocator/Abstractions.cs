// Stand-in for Xam.Plugin.Geolocator (package not served here): the Plugin.Geolocator.Abstractions
// types the app uses (IGeolocator, Position, event arguments, Address, GeolocationException).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        bool IsListening { get; }
        double DesiredAccuracy { get; set; }

        event EventHandler<PositionEventArgs> PositionChanged;
        event EventHandler<PositionErrorEventArgs> PositionError;

        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance);
        Task<bool> StopListeningAsync();
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
        Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null);
    }

    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        // Metres.
        public double Accuracy { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position ?? throw new ArgumentNullException(nameof(position));
        }

        public Position Position { get; }
    }

    /// <summary>
    /// Unlike the plugin's class, these arguments carry no Error telling which GeolocationError
    /// occurred.
    /// </summary>
    public class PositionErrorEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Empty here; the plugin's Address holds locality, postal code and other fields.
    /// </summary>
    public class Address
    {
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error)
            : base("A geolocation error occured: " + error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }
}

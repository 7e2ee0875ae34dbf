// Stand-in for Xam.Plugin.Geolocator (package not served here): CrossGeolocator.Current, the one GPS
// device, and its implementation. The host plays the device: ReportPosition gives a fix.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly GeolocatorImplementation current = new GeolocatorImplementation();

        public static IGeolocator Current => current;
    }

    public class GeolocatorImplementation : IGeolocator
    {
        Position lastPosition;

        public bool IsListening { get; private set; }
        public double DesiredAccuracy { get; set; } = 100;

        public event EventHandler<PositionEventArgs> PositionChanged;

        // No errors are reported here.
        public event EventHandler<PositionErrorEventArgs> PositionError
        {
            add { }
            remove { }
        }

        // The host decides how often fixes come, so minimumTime and minimumDistance are not applied.
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance)
        {
            IsListening = true;
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            IsListening = false;
            return Task.FromResult(true);
        }

        // The last fix; fails at once when there has been none (the package waits, then times out).
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            if (lastPosition == null)
                return Task.FromException<Position>(new GeolocationException(GeolocationError.PositionUnavailable));
            return Task.FromResult(lastPosition);
        }

        // There is no geocoder here.
        public Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null)
        {
            return Task.FromResult<IEnumerable<Address>>(new List<Address>());
        }

        // Host: the device has a new fix. It is kept for GetPositionAsync and raised while listening.
        public void ReportPosition(Position position)
        {
            lastPosition = position;
            if (IsListening)
                PositionChanged?.Invoke(this, new PositionEventArgs(position));
        }
    }
}

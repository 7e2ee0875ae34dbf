// Stand-in for Xamarin.Forms.GoogleMaps (package not served here): CameraPosition, CameraUpdate and
// CameraUpdateFactory. A CameraUpdate only carries what it was made from.
namespace Xamarin.Forms.GoogleMaps
{
    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }
        public double Zoom { get; }
    }

    public sealed class CameraUpdate
    {
        internal CameraUpdate(Position position, double? zoom)
        {
            Position = position;
            Zoom = zoom;
        }

        public Position Position { get; }
        // null when the update keeps the current zoom (NewPosition).
        public double? Zoom { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPosition(Position position)
        {
            return new CameraUpdate(position, null);
        }

        public static CameraUpdate NewPositionZoom(Position position, double zoom)
        {
            return new CameraUpdate(position, zoom);
        }
    }
}

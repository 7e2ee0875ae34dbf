// Stand-in for Xamarin.Forms.GoogleMaps (package not served here): Polyline (reference equality,
// like the package) and Circle (only the element type of Map.Circles).
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
    public sealed class Polyline
    {
        public IList<Position> Positions { get; } = new List<Position>();
        public bool IsClickable { get; set; }
        public Color StrokeColor { get; set; } = Color.Blue;
        public float StrokeWidth { get; set; } = 1f;
        public object Tag { get; set; }
    }

    public sealed class Circle
    {
    }
}

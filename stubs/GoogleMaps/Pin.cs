// Stand-in for Xamarin.Forms.GoogleMaps (package not served here): Pin and PinType. Pins compare by
// value (Label, Position, Type, Address) as the package's Pin does. Id is not in the package any
// more but the app shows it: here it is the pin's creation number (1, 2, 3, ... per run).
using System.Threading;

namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public class Pin
    {
        static int lastId;
        bool isVisible = true;

        public Pin()
        {
            Id = Interlocked.Increment(ref lastId);
        }

        public int Id { get; }
        public PinType Type { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
        public Position Position { get; set; }
        public object Tag { get; set; }
        public bool Flat { get; set; }

        // Hiding the map's selected pin clears the selection, as the package's renderer does.
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                if (!value && Map != null && this == Map.SelectedPin)
                    Map.SelectedPin = null;
            }
        }

        // The map whose Pins hold this pin, if any.
        internal Map Map { get; set; }

        public bool Equals(Pin other)
        {
            return other is not null && Label == other.Label && Position.Equals(other.Position)
                && Type == other.Type && Address == other.Address;
        }

        public override bool Equals(object obj) => Equals(obj as Pin);

        public override int GetHashCode()
        {
            return System.HashCode.Combine(Label, Position, Type, Address);
        }

        public static bool operator ==(Pin left, Pin right) => Equals(left, right);
        public static bool operator !=(Pin left, Pin right) => !Equals(left, right);
    }
}

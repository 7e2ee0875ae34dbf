// Stand-in for Xamarin.Forms.GoogleMaps (package not served here): the event arguments of Map's events.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public sealed class CameraChangedEventArgs : EventArgs
    {
        internal CameraChangedEventArgs(CameraPosition position)
        {
            Position = position;
        }

        public CameraPosition Position { get; }
    }

    public sealed class SelectedPinChangedEventArgs : EventArgs
    {
        internal SelectedPinChangedEventArgs(Pin selectedPin)
        {
            SelectedPin = selectedPin;
        }

        public Pin SelectedPin { get; }
    }

    public sealed class PinClickedEventArgs : EventArgs
    {
        internal PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
        public bool Handled { get; set; }
    }

    public sealed class MapLongClickedEventArgs : EventArgs
    {
        internal MapLongClickedEventArgs(Position point)
        {
            Point = point;
        }

        public Position Point { get; }
    }
}

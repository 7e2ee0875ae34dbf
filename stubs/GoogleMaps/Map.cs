// Stand-in for Xamarin.Forms.GoogleMaps (package not served here): the Map view and MapType. It keeps
// the live Pins/Polylines/Circles, moves its camera in MoveToRegion and raises the map events. The
// renderer's part (marker taps, long presses) is done by the host through SendPinClicked and
// SendMapLongClicked.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.GoogleMaps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
        Terrain,
        None
    }

    public class Map : View
    {
        const double MaxZoom = 21;

        public static readonly BindableProperty SelectedPinProperty = BindableProperty.Create(
            nameof(SelectedPin), typeof(Pin), typeof(Map), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var map = (Map)bindable;
                map.SelectedPinChanged?.Invoke(map, new SelectedPinChangedEventArgs((Pin)newValue));
            });

        public Map()
        {
            Pins = new PinCollection(this);
        }

        public ObservableCollection<Pin> Pins { get; }
        public ObservableCollection<Polyline> Polylines { get; } = new PolylineCollection();
        public ObservableCollection<Circle> Circles { get; } = new ObservableCollection<Circle>();

        public MapType MapType { get; set; }
        public bool IsShowingUser { get; set; }
        public CameraUpdate InitialCameraUpdate { get; set; } =
            CameraUpdateFactory.NewPositionZoom(new Position(41.89, 12.49), 10);
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new Position(41.89, 12.49), 10);
        public MapSpan VisibleRegion { get; private set; }

        public Pin SelectedPin
        {
            get => (Pin)GetValue(SelectedPinProperty);
            set => SetValue(SelectedPinProperty, value);
        }

        public event EventHandler<CameraChangedEventArgs> CameraChanged;
        public event EventHandler<MapLongClickedEventArgs> MapLongClicked;
        public event EventHandler<PinClickedEventArgs> PinClicked;
        public event EventHandler<SelectedPinChangedEventArgs> SelectedPinChanged;

        // The camera move is done at once (no animation); CameraChanged is raised afterwards on the
        // main thread, once the map has moved, as the renderer does.
        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            VisibleRegion = mapSpan;
            CameraPosition = new CameraPosition(mapSpan.Center, ZoomFor(mapSpan));
            var args = new CameraChangedEventArgs(CameraPosition);
            Device.BeginInvokeOnMainThread(() => CameraChanged?.Invoke(this, args));
        }

        // Host: a tap on the pin's marker.
        public void SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            if (!args.Handled)
                SelectedPin = pin;
        }

        // Host: a long press on the map at the given point.
        public void SendMapLongClicked(Position point)
        {
            MapLongClicked?.Invoke(this, new MapLongClickedEventArgs(point));
        }

        // Google zoom level at which the span's width fills 256 device-independent pixels
        // (zoom 0 shows 360 degrees of longitude in 256 dp).
        static double ZoomFor(MapSpan span)
        {
            return Math.Min(Math.Max(Math.Log2(360.0 / span.LongitudeDegrees), 0), MaxZoom);
        }

        sealed class PinCollection : ObservableCollection<Pin>
        {
            readonly Map map;

            public PinCollection(Map map)
            {
                this.map = map;
            }

            protected override void InsertItem(int index, Pin item)
            {
                if (item.Label == null)
                    throw new ArgumentException("Pin must have a Label to be added to a map");
                base.InsertItem(index, item);
                item.Map = map;
            }

            protected override void RemoveItem(int index)
            {
                var pin = this[index];
                base.RemoveItem(index);
                pin.Map = null;
                if (pin == map.SelectedPin)
                    map.SelectedPin = null;
            }

            protected override void ClearItems()
            {
                var pins = new Pin[Count];
                CopyTo(pins, 0);
                base.ClearItems();
                foreach (var pin in pins)
                {
                    pin.Map = null;
                    if (pin == map.SelectedPin)
                        map.SelectedPin = null;
                }
            }
        }

        sealed class PolylineCollection : ObservableCollection<Polyline>
        {
            protected override void InsertItem(int index, Polyline item)
            {
                if (item.Positions.Count < 2)
                    throw new ArgumentException("Polyline must have a 2 positions to be added to a map");
                base.InsertItem(index, item);
            }
        }
    }
}

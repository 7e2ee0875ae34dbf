// The start: plays the phone's platform head (creates App and hands it the platform classes) on the
// headless platform stand-in, then reads commands from standard input and prints what the page shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Plugin.Geolocator;
using Plugin.Settings;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Stubs;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Internals;
using MapPosition = Xamarin.Forms.GoogleMaps.Position;
using GpsPosition = Plugin.Geolocator.Abstractions.Position;

namespace AlignmentViewer.Host
{
    static class Program
    {
        static readonly Queue<object> dialogs = new Queue<object>();
        static Page page;
        static int gestureId;

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project host -- DATA_FOLDER");
                return 2;
            }
            string data = Path.GetFullPath(args[0]).TrimEnd('/');
            Directory.CreateDirectory(data);

            HeadlessPlatform.Init();
            HeadlessPlatform.UriOpened += uri => Console.WriteLine("open " + uri);
            HeadlessPlatform.OnAlert = OpenAlert;
            HeadlessPlatform.OnActionSheet = OpenSheet;

            App.density = 2;
            App.screenWidth = 400;
            App.screenHeight = 800;
            CrossSettings.FilePath = data + ".settings";
            SKCanvasView.PixelDensity = App.density;
            App.Init(new PostCodeTable(), new MediaScanner(), new SetupSampleData(data));
            new App(data);
            page = Application.Current.MainPage;
            HeadlessPlatform.Attach(page);
            Do(() => HeadlessPlatform.Layout(page, 400, 800));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + line);
                if (dialogs.Count > 0)
                    Do(() => Answer(line.Trim()));
                else if (line.Trim() == "quit")
                    break;
                else if (line.Trim() != "")
                    Do(() => Command(line.Trim()));
            }
            return 0;
        }

        // Runs one step and what it set going; the app's exceptions are printed and the loop goes on.
        static void Do(Action step)
        {
            for (int tries = 0; tries < 5; tries++)
            {
                try
                {
                    step();
                    HeadlessPlatform.RunUntilIdle();
                    return;
                }
                catch (Exception e)
                {
                    Console.WriteLine($"error: {e.GetType().Name}: {e.Message}");
                    string where = (e.StackTrace ?? "").Split('\n').Select(l => l.Trim())
                        .FirstOrDefault(l => !l.StartsWith("at System.") && !l.StartsWith("at Xamarin."));
                    if (where != null)
                        Console.WriteLine("  " + where);
                    step = () => { };
                }
            }
        }

        static void OpenAlert(AlertArguments a)
        {
            string title = string.IsNullOrEmpty(a.Title) ? "" : a.Title + ": ";
            Console.WriteLine($"[alert] {title}{a.Message} ({Buttons(a.Accept, a.Cancel)})");
            dialogs.Enqueue(a);
        }

        static void OpenSheet(ActionSheetArguments a)
        {
            var buttons = new[] { a.Cancel, a.Destruction }.Concat(a.Buttons ?? Enumerable.Empty<string>());
            Console.WriteLine($"[sheet] {a.Title} ({Buttons(buttons.ToArray())})");
            dialogs.Enqueue(a);
        }

        static string Buttons(params string[] buttons)
        {
            return string.Join(" / ", buttons.Where(b => b != null));
        }

        // The next line answers the oldest open dialog: a button's text, or empty to dismiss it.
        static void Answer(string line)
        {
            if (dialogs.Peek() is AlertArguments alert)
            {
                if (line != "" && !Same(line, alert.Accept) && !Same(line, alert.Cancel))
                {
                    Console.WriteLine($"answer with one of: {Buttons(alert.Accept, alert.Cancel)} (empty line to dismiss)");
                    return;
                }
                dialogs.Dequeue();
                alert.SetResult(Same(line, alert.Accept));
            }
            else
            {
                var sheet = (ActionSheetArguments)dialogs.Peek();
                var buttons = new[] { sheet.Cancel, sheet.Destruction }.Concat(sheet.Buttons ?? Enumerable.Empty<string>())
                    .Where(b => b != null).ToArray();
                string chosen = buttons.FirstOrDefault(b => Same(line, b));
                if (line != "" && chosen == null)
                {
                    Console.WriteLine($"answer with one of: {Buttons(buttons)} (empty line to dismiss)");
                    return;
                }
                dialogs.Dequeue();
                sheet.SetResult(chosen);
            }
        }

        static bool Same(string line, string button)
        {
            return button != null && string.Equals(line, button.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static void Command(string line)
        {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string rest = w.Length > 2 ? line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries)[2] : "";
            switch (w[0])
            {
                case "tap" when w.Length == 2:
                    Tap(w[1]);
                    break;
                case "type" when w.Length >= 2:
                    if (Find(w[1]) is InputView input)
                    {
                        input.Focus();
                        input.Text = rest;
                        input.Unfocus();
                    }
                    else
                        Console.WriteLine($"{w[1]} is not a text entry");
                    break;
                case "pick" when w.Length >= 3:
                    Pick(w[1], rest);
                    break;
                case "slide" when w.Length == 3:
                    if (Find(w[1]) is Slider slider)
                        slider.Value = Number(w[2]);
                    else
                        Console.WriteLine($"{w[1]} is not a slider");
                    break;
                case "show":
                    if (w.Length == 1)
                        ShowAll(page, Names());
                    foreach (string name in w.Skip(1))
                        Show(name);
                    break;
                case "pins":
                    Pins();
                    break;
                case "lines":
                    Lines();
                    break;
                case "gps" when w.Length == 3 || w.Length == 4:
                    ((GeolocatorImplementation)CrossGeolocator.Current).ReportPosition(new GpsPosition
                    {
                        Latitude = Number(w[1]),
                        Longitude = Number(w[2]),
                        Accuracy = w.Length == 4 ? Number(w[3]) : 5,
                    });
                    break;
                case "camera" when w.Length == 3 || w.Length == 4:
                    Map().MoveToRegion(MapSpan.FromCenterAndRadius(new MapPosition(Number(w[1]), Number(w[2])),
                        Distance.FromMeters(w.Length == 4 ? Number(w[3]) : 150)));
                    break;
                case "longpress" when w.Length == 3:
                    Map().SendMapLongClicked(new MapPosition(Number(w[1]), Number(w[2])));
                    break;
                case "select" when w.Length == 2:
                    int n = (int)Number(w[1]);
                    var map = Map();
                    if (n >= 1 && n <= map.Pins.Count)
                        map.SendPinClicked(map.Pins[n - 1]);
                    else
                        Console.WriteLine($"no pin {w[1]} (there are {map.Pins.Count})");
                    break;
                case "pan" when w.Length == 4:
                    Pan(w[1], Number(w[2]), Number(w[3]));
                    break;
                case "pinch" when w.Length == 3:
                    Pinch(w[1], Number(w[2]));
                    break;
                case "size" when w.Length == 3:
                    HeadlessPlatform.Layout(page, Number(w[1]), Number(w[2]));
                    break;
                case "png" when w.Length >= 3:
                    Png(w[1], rest);
                    break;
                default:
                    Console.WriteLine("unknown command: " + line +
                        " (tap, type, pick, slide, show, pins, lines, gps, camera, longpress, select, pan, pinch, size, png, quit)");
                    break;
            }
        }

        static double Number(string text)
        {
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                throw new FormatException("not a number: " + text);
            return value;
        }

        // A control by its x:Name (the page's name scope), else by a field of the page; NAME/i/j follows
        // Children indexes from the named layout (rows built in code, e.g. gridLinesList/1/2).
        static object Find(string name)
        {
            string[] path = name.Split('/');
            if (path.Length > 1)
            {
                object at = Find(path[0]);
                foreach (string index in path.Skip(1))
                {
                    if (!(at is Layout<View> layout) || !int.TryParse(index, out int i) || i < 0 || i >= layout.Children.Count)
                    {
                        Console.WriteLine("no control at " + name);
                        return null;
                    }
                    at = layout.Children[i];
                }
                return at;
            }
            object found = page.FindByName<object>(name);
            if (found == null)
            {
                for (Type t = page.GetType(); found == null && t != typeof(Page); t = t.BaseType)
                    found = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly)?.GetValue(page) as Element;
            }
            if (found == null)
                Console.WriteLine("no control named " + name);
            return found;
        }

        static Map Map()
        {
            return Find("mapObject") as Map ?? throw new InvalidOperationException("no map");
        }

        static bool Visible(Element e)
        {
            for (; e != null; e = e.Parent)
                if (e is VisualElement v && !v.IsVisible)
                    return false;
            return true;
        }

        static void Tap(string name)
        {
            object found = Find(name);
            if (found == null)
                return;
            if (!(found is View view))
            {
                Console.WriteLine(name + " is not a view");
                return;
            }
            if (!Visible(view) || !view.IsEnabled)
            {
                Console.WriteLine(name + (view.IsEnabled ? " is not visible" : " is disabled"));
                return;
            }
            if (view is IButtonController button)
            {
                button.SendClicked();
                return;
            }
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps.Count == 0)
                Console.WriteLine(name + " has no tap gesture");
            foreach (var tap in taps)
                tap.SendTapped(view);
        }

        static void Pick(string name, string item)
        {
            object found = Find(name);
            if (found == null)
                return;
            if (!(found is Picker picker))
            {
                Console.WriteLine(name + " is not a picker");
                return;
            }
            // A picker is chosen from once it is on screen or the app has opened it (Focus()).
            int index = picker.Items.IndexOf(item);
            if (!Visible(picker) && !picker.IsFocused)
                Console.WriteLine(name + " is not open");
            else if (index < 0)
                Console.WriteLine($"{name} has no item \"{item}\" (items: {string.Join(" | ", picker.Items)})");
            else
            {
                picker.SelectedIndex = index;
                picker.Unfocus();
            }
        }

        // Element -> its x:Name (or the page field holding it).
        static Dictionary<Element, string> Names()
        {
            var names = new Dictionary<Element, string>();
            var fields = new List<FieldInfo>();
            for (Type t = page.GetType(); t != typeof(Page); t = t.BaseType)
                fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly));
            foreach (var f in fields.OrderBy(f => page.FindByName<object>(f.Name) == null))
                if (f.GetValue(page) is Element e)
                    names.TryAdd(e, f.Name);
            return names;
        }

        static string Text(object control)
        {
            switch (control)
            {
                case Label label: return label.Text ?? label.FormattedText?.ToString();
                case InputView input: return input.Text;
                case Button button: return button.Text;
                case Picker picker:
                    return $"{picker.SelectedItem ?? "(none)"} [items: {string.Join(" | ", picker.Items)}]";
                case Slider slider: return slider.Value.ToString(CultureInfo.InvariantCulture);
                case Switch toggle: return toggle.IsToggled ? "on" : "off";
                default: return null;
            }
        }

        static void ShowAll(Element e, Dictionary<Element, string> names)
        {
            if (e is VisualElement v && !v.IsVisible)
                return;
            if (e is Label || e is Entry || e is Button)
            {
                string text = Text(e);
                if (!string.IsNullOrEmpty(text))
                    Console.WriteLine($"{(names.TryGetValue(e, out string name) ? name : "(" + e.GetType().Name + ")")}: {text}");
            }
            foreach (Element child in ((IElementController)e).LogicalChildren)
                ShowAll(child, names);
        }

        static void Show(string name)
        {
            object found = Find(name);
            if (found == null)
                return;
            string text = Text(found);
            string state = found is Element e && !Visible(e) ? "(hidden)" : "(visible)";
            Console.WriteLine(text == null ? $"{name}: {state}" : $"{name}: {text}" + (state == "(hidden)" ? " " + state : ""));
        }

        static string LatLng(MapPosition p)
        {
            return p.Latitude.ToString("F6", CultureInfo.InvariantCulture) + "," + p.Longitude.ToString("F6", CultureInfo.InvariantCulture);
        }

        static void Pins()
        {
            var pins = Map().Pins;
            if (pins.Count == 0)
                Console.WriteLine("no pins");
            for (int i = 0; i < pins.Count; i++)
                Console.WriteLine($"{i + 1}. {pins[i].Label} | {pins[i].Address} | {LatLng(pins[i].Position)} | {pins[i].Tag}");
        }

        static void Lines()
        {
            var lines = Map().Polylines;
            if (lines.Count == 0)
                Console.WriteLine("no lines");
            for (int i = 0; i < lines.Count; i++)
            {
                var l = lines[i];
                string points = l.Positions.Count == 0 ? "" : $" {LatLng(l.Positions[0])} .. {LatLng(l.Positions[l.Positions.Count - 1])}";
                Console.WriteLine($"{i + 1}. {l.Tag} {l.StrokeColor.ToHex()} width {l.StrokeWidth.ToString(CultureInfo.InvariantCulture)} {l.Positions.Count} points{points}");
            }
        }

        static void Pan(string name, double dx, double dy)
        {
            if (!(Find(name) is View view))
                return;
            var pans = view.GestureRecognizers.OfType<PanGestureRecognizer>().ToList();
            if (pans.Count == 0)
                Console.WriteLine(name + " has no pan gesture");
            int id = ++gestureId;
            foreach (var pan in pans)
            {
                pan.SendPanStarted(view, id);
                pan.SendPan(view, dx, dy, id);
                pan.SendPanCompleted(view, id);
            }
        }

        static void Pinch(string name, double scale)
        {
            if (!(Find(name) is View view))
                return;
            var pinches = view.GestureRecognizers.OfType<PinchGestureRecognizer>().ToList();
            if (pinches.Count == 0)
                Console.WriteLine(name + " has no pinch gesture");
            var centre = new Point(0.5, 0.5);
            foreach (var pinch in pinches)
            {
                pinch.SendPinchStarted(view, centre);
                pinch.SendPinch(view, scale, centre);
                pinch.SendPinchEnded(view);
            }
        }

        static void Png(string name, string file)
        {
            object found = Find(name);
            if (found == null)
                return;
            if (!(found is SKCanvasView canvas))
                Console.WriteLine(name + " is not a canvas");
            else if (canvas.LastImage == null)
                Console.WriteLine(name + " has not drawn yet");
            else
            {
                using (SKData png = canvas.LastImage.Encode(SKEncodedImageFormat.Png, 100))
                    File.WriteAllBytes(file, png.ToArray());
                Console.WriteLine($"saved {file} ({canvas.LastImage.Width}x{canvas.LastImage.Height})");
            }
        }
    }
}

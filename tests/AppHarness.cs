/*
 * Builds a headless run of the app and drives it like input. The first harness registers the
 * platform's dialog and URI callbacks, and a static field points them at whichever harness is
 * current. Start connects the settings file, the postcode table, the no-op media scanner and the
 * sample data to App, then lays the page out at 400x800 units. Each input helper ends with Run so
 * the app's queued work has settled before the caller asserts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlignmentViewer.Host;
using Plugin.Geolocator;
using Plugin.Settings;
using SkiaSharp.Views.Forms;
using Stubs;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using GpsPosition = Plugin.Geolocator.Abstractions.Position;

namespace AlignmentViewer.Tests
{
    /// <summary>
    /// Starts the app as the host does, on a temporary data folder, and drives it as a user would.
    /// Dialogs are recorded and answered from Answers (an action sheet with its cancel button, an
    /// alert with its cancel button, when none is queued).
    /// </summary>
    public class AppHarness : IDisposable
    {
        /// <summary>
        /// Only the first harness registers the callbacks, and they reach the latest harness
        /// through this field, so harnesses alive at the same time share one dialog stream.
        /// </summary>
        static AppHarness current;
        public readonly string Data = Path.Combine(Path.GetTempPath(), "avapp-" + Guid.NewGuid().ToString("N"));
        public readonly List<string> Dialogs = new List<string>();
        public readonly Queue<string> Answers = new Queue<string>();
        public readonly List<string> Opened = new List<string>();
        public MainPage Page;

        public AppHarness(params string[] answers)
        {
            if (current == null)
            {
                HeadlessPlatform.Init();
                HeadlessPlatform.UriOpened += uri => current.Opened.Add(uri.ToString());
                HeadlessPlatform.OnAlert = a =>
                {
                    current.Dialogs.Add(a.Title + ": " + a.Message);
                    // An alert counts as accepted only when the next queued answer equals its
                    // accept text; an answer that does not match is still dequeued, and an empty
                    // queue means cancel.
                    a.SetResult(current.Answers.Count > 0 && current.Answers.Dequeue() == a.Accept);
                };
                HeadlessPlatform.OnActionSheet = a =>
                {
                    current.Dialogs.Add(a.Title);
                    a.SetResult(current.Answers.Count > 0 ? current.Answers.Dequeue() : a.Cancel);
                };
            }
            current = this;
            // Density 2 on both the app and the canvases makes a 400x800 layout paint canvases at
            // twice their unit size, which the tests' pixel positions assume.
            App.density = 2;
            SKCanvasView.PixelDensity = 2;
            Start(answers);
        }

        /// <summary>
        /// A start of the app on the data folder, with the settings kept beside it.
        /// </summary>
        public void Start(params string[] answers)
        {
            // Answers are queued before the app is built so that dialogs raised during start-up
            // take them.
            foreach (string answer in answers)
                Answers.Enqueue(answer);
            // Setting the path reloads from this file, so a second Start on the same harness sees
            // what the first run saved.
            CrossSettings.FilePath = Data + ".settings";
            App.Init(new PostCodeTable(), new MediaScanner(), new SetupSampleData(Data));
            new App(Data);
            Page = (MainPage)Application.Current.MainPage;
            HeadlessPlatform.Attach(Page);
            HeadlessPlatform.Layout(Page, 400, 800);
            Run();
        }

        public void Run()
        {
            HeadlessPlatform.RunUntilIdle(60);
        }

        public T Get<T>(string name)
        {
            return Page.FindByName<T>(name);
        }

        public string Text(string name)
        {
            object control = Get<object>(name);
            // A control that is neither a Label nor a Button must be an InputView, or the cast
            // throws.
            return control is Label label ? label.Text : control is Button button ? button.Text : ((InputView)control).Text;
        }

        public Map Map => Get<Map>("mapObject");

        public void Tap(string name)
        {
            var view = Get<View>(name);
            // A view gets both its click and every tap recognizer, so the same call works for
            // buttons and for tappable layouts.
            if (view is IButtonController button)
                button.SendClicked();
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                tap.SendTapped(view);
            Run();
        }

        public void Pick(string name, string item)
        {
            var picker = Get<Picker>(name);
            // An item that is not in the list makes IndexOf return -1, which clears the selection
            // instead of failing.
            picker.SelectedIndex = picker.Items.IndexOf(item);
            Run();
        }

        public void Type(string name, string text)
        {
            var entry = Get<InputView>(name);
            // The text is set between focus and unfocus so that handlers on either focus change
            // see the edit as they would for typing.
            entry.Focus();
            entry.Text = text;
            entry.Unfocus();
            Run();
        }

        /// <summary>
        /// The current geolocator must be the implementation that has ReportPosition; the accuracy
        /// is 4 unless one is given.
        /// </summary>
        public void Gps(double lat, double lng, double accuracy = 4)
        {
            ((GeolocatorImplementation)CrossGeolocator.Current).ReportPosition(new GpsPosition { Latitude = lat, Longitude = lng, Accuracy = accuracy });
            Run();
        }

        public void Camera(double lat, double lng, double radius = 150)
        {
            Map.MoveToRegion(MapSpan.FromCenterAndRadius(new Xamarin.Forms.GoogleMaps.Position(lat, lng), Distance.FromMeters(radius)));
            Run();
        }

        /// <summary>
        /// First start, the manual declined, then the sample project chosen in the File section.
        /// </summary>
        public static AppHarness WithSampleProject()
        {
            // The single queued "No" answers the first alert of a fresh start.
            var app = new AppHarness("No");
            app.Tap("buttonFile");
            app.Tap("menu");
            app.Tap("buttonProjectPick");
            app.Pick("pickerFolder", "Sample Project");
            return app;
        }

        public void Dispose()
        {
            Directory.Delete(Data, true);
            File.Delete(Data + ".settings");
        }
    }
}

// Stand-in for the Xamarin.Forms phone platform (the Android head's Forms.Init and renderers).
// It replaces Forms.Init: IPlatformServices with one main thread that the host pumps (main queue,
// timers, await continuations), named font sizes, Device.OpenUri, a ticker that ends animations at
// once, the system resources, DisplayAlert/DisplayActionSheet, platform-enabled elements (so layout
// and SizeChanged happen) and focus.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs
{
    public static class HeadlessPlatform
    {
        class Timer
        {
            public TimeSpan Interval;
            public TimeSpan Due;
            public Func<bool> Callback;
        }

        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly object subscriber = new object();

        // Raised for every Device.OpenUri.
        public static event Action<Uri> UriOpened;

        // Called on the main thread for each dialog the page opens; the answer goes to its SetResult.
        public static Action<AlertArguments> OnAlert;
        public static Action<ActionSheetArguments> OnActionSheet;

        // Installs the platform; the calling thread becomes the main thread.
        public static void Init()
        {
            Device.PlatformServices = new Services();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            SynchronizationContext.SetSynchronizationContext(new MainContext());
        }

        // Queues an action for the main thread (any thread may call it).
        public static void Post(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        // Runs queued actions and due timers until none is left; true if anything ran.
        public static bool RunPending()
        {
            bool ran = false;
            while (true)
            {
                Action next = null;
                Timer timer = null;
                lock (gate)
                {
                    if (queue.Count > 0)
                        next = queue.Dequeue();
                    else
                        timer = timers.Find(t => t.Due <= clock.Elapsed);
                }
                if (next != null)
                    next();
                else if (timer != null)
                {
                    timer.Due = clock.Elapsed + timer.Interval;
                    if (!timer.Callback())
                        lock (gate)
                            timers.Remove(timer);
                }
                else
                    return ran;
                ran = true;
            }
        }

        // Pumps until nothing has arrived for quietMs (worker threads posting back), at most 10 s.
        public static void RunUntilIdle(int quietMs = 150)
        {
            TimeSpan quiet = TimeSpan.FromMilliseconds(quietMs);
            TimeSpan end = clock.Elapsed + TimeSpan.FromSeconds(10);
            TimeSpan quietSince = clock.Elapsed;
            while (true)
            {
                if (RunPending())
                    quietSince = clock.Elapsed;
                lock (gate)
                {
                    if (queue.Count > 0)
                        continue;
                    TimeSpan now = clock.Elapsed;
                    if (now - quietSince >= quiet || now >= end)
                        return;
                    TimeSpan wait = quietSince + quiet - now;
                    foreach (Timer t in timers)
                        if (t.Due - now < wait)
                            wait = t.Due - now;
                    Monitor.Wait(gate, wait < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : wait);
                }
            }
        }

        // Makes the page live: platform-enabled elements (now and later), focus, dialogs.
        public static void Attach(Page page)
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName,
                (p, a) => Post(() => OnAlert?.Invoke(a)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName,
                (p, a) => Post(() => OnActionSheet?.Invoke(a)));

            // Dialogs the page opened before this are sent when it becomes platform-enabled.
            Enable(page);
            page.DescendantAdded -= OnDescendantAdded;
            page.DescendantAdded += OnDescendantAdded;
        }

        // Lays the page out at w x h (landscape when w > h) and runs what that queued.
        public static void Layout(Page page, double w, double h)
        {
            page.Layout(new Rectangle(0, 0, w, h));
            RunPending();
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            Enable(e.Element);
        }

        static void Enable(Element element)
        {
            if (element is VisualElement ve)
            {
                ve.IsPlatformEnabled = true;
                ve.FocusChangeRequested -= OnFocusChangeRequested;
                ve.FocusChangeRequested += OnFocusChangeRequested;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
                Enable(child);
        }

        static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs a)
        {
            ((IElementController)sender).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, a.Focus);
            a.Result = true;
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => HeadlessPlatform.Post(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class HeadlessTicker : Ticker
        {
            // Not enabled by the system: animations jump to their end values.
            public override bool SystemEnabled => false;
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }

        class Services : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Post(action);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                lock (gate)
                    timers.Add(new Timer { Interval = interval, Due = clock.Elapsed + interval, Callback = callback });
            }

            public void OpenUriAction(Uri uri) => UriOpened?.Invoke(uri);

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Large: return 18;
                    case NamedSize.Title: return 20;
                    case NamedSize.Header: return 20;
                    default: return 14;
                }
            }

            public Ticker CreateTicker() => new HeadlessTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
                => new SizeRequest(new Size(40, 20));

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
                => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
                => throw new NotSupportedException("no network on the headless platform");

            public IIsolatedStorageFile GetUserStoreForApplication()
                => throw new NotSupportedException("no isolated storage on the headless platform");

            public void QuitApplication() { }
        }
    }
}

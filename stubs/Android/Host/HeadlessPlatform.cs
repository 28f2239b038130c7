// Stand-in for Xamarin.Forms' Android platform: a headless host with no screen. Forms.Init installs the
// platform services (main-thread queue, timers, URLs opened), a ticker whose animations complete at once, the system
// styles, and answers for alerts, action sheets and prompts (by default the accept button or first
// choice; a caller such as a test can queue other answers). LoadApplication makes the app current and
// starts it. Each page that appears and each alert is printed on one line.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public static class HeadlessPlatform
    {
        static readonly ConcurrentQueue<object> answers = new ConcurrentQueue<object>();
        static Page shown;

        public static Android.App.Activity Activity { get; private set; }

        public static Application Application { get; private set; }

        /// <summary>The page on screen (it has been sent Appearing).</summary>
        public static Page CurrentPage => shown;

        /// <summary>The next alert takes this answer: a bool for an alert, a string for an action sheet or a prompt (null cancels).</summary>
        public static void QueueAnswer(object answer) => answers.Enqueue(answer);

        public static void Init(Android.Content.Context activity)
        {
            Activity = activity as Android.App.Activity;
            // The app's private folders (SpecialFolder.Personal, LocalApplicationData) are in the device's data folder.
            System.Environment.SetEnvironmentVariable("HOME", DeviceSettings.DataDir);
            Directory.CreateDirectory(Path.Combine(DeviceSettings.DataDir, "Documents"));
            Directory.CreateDirectory(Path.Combine(DeviceSettings.DataDir, ".local", "share"));
            MainLoop.Attach();
            Device.PlatformServices = new Services();
            Device.Info = new Info();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new NoAnimations());
            DependencyService.Register<ISystemResourcesProvider, Resources>();
            MessagingCenter.Unsubscribe<Page, AlertArguments>(typeof(HeadlessPlatform), Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(typeof(HeadlessPlatform), Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(typeof(HeadlessPlatform), Page.PromptSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(HeadlessPlatform), Page.AlertSignalName, (page, a) =>
            {
                var answer = Answer(a.Accept != null);
                Log.Print($"alert: {a.Title} | {a.Message} | {a.Accept}/{a.Cancel} -> {answer}");
                a.SetResult(answer is bool b && b);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(HeadlessPlatform), Page.ActionSheetSignalName, (page, a) =>
            {
                var answer = Answer(a.Buttons?.FirstOrDefault() ?? a.Cancel) as string;
                Log.Print($"action sheet: {a.Title} | {string.Join(", ", a.Buttons ?? Enumerable.Empty<string>())} -> {answer}");
                a.SetResult(answer);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(typeof(HeadlessPlatform), Page.PromptSignalName, (page, a) =>
            {
                var answer = Answer(a.InitialValue ?? "") as string;
                Log.Print($"prompt: {a.Title} | {a.Message} -> {answer}");
                a.SetResult(answer);
            });
            MainLoop.Idle -= Refresh;
            MainLoop.Idle += Refresh;
        }

        public static void LoadApplication(Android.App.Activity activity, Application application)
        {
            Application = application;
            Application.Current = application;
            shown = null;
            application.SendStart();
            Refresh();
        }

        static object Answer(object byDefault) => answers.TryDequeue(out var answer) ? answer : byDefault;

        /// <summary>Sends Disappearing/Appearing when the page on screen changes, as the screen would.</summary>
        public static void Refresh()
        {
            // The page on screen is the top modal page, else the current page inside the main page.
            var page = Visible(Application?.MainPage);
            if (page == shown)
                return;
            shown?.SendDisappearing();
            shown = page;
            if (page == null)
                return;
            Log.Print($"page: {page.GetType().FullName}" + (string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\""));
            for (Element e = page; e != null; e = e.Parent)
                if (e is VisualElement v)
                    v.IsPlatformEnabled = true;
            WebViews.Attach(page);
            page.SendAppearing();
        }

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<NavigationPage, object> hooked = new System.Runtime.CompilerServices.ConditionalWeakTable<NavigationPage, object>();

        // As a renderer does, a push shows the new page (Disappearing, then Appearing) before the push's task completes.
        static void Hook(NavigationPage navigation)
        {
            if (hooked.TryGetValue(navigation, out _))
                return;
            hooked.Add(navigation, null);
            ((INavigationPageController)navigation).PushRequested += (sender, e) => Refresh();
        }

        static Page Visible(Page page)
        {
            if (page == null)
                return null;
            var modal = page.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
                return Visible(modal);
            switch (page)
            {
                case FlyoutPage flyout:
                    return flyout.IsPresented ? flyout.Flyout : Visible(flyout.Detail);
                case NavigationPage navigation:
                    Hook(navigation);
                    return Visible(navigation.CurrentPage);
                case TabbedPage tabbed:
                    return Visible(tabbed.CurrentPage);
                case CarouselPage carousel:
                    return Visible(carousel.CurrentPage);
            }
            return page;
        }

        class Services : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => !MainLoop.IsMainThread;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
            public Ticker CreateTicker() => new NoAnimations();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            public string GetMD5Hash(string input) => GetHash(input);
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => Outbox.Send("url", uri.ToString());
            public void StartTimer(TimeSpan interval, Func<bool> callback) => MainLoop.StartTimer(interval, callback);
            public void QuitApplication() => MainLoop.Quit();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }
        }

        class Info : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(DeviceSettings.ScreenWidthPixels, DeviceSettings.ScreenWidthPixels * 16 / 9.0);
            public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);
            public override double ScalingFactor => DeviceSettings.ScreenDensity;
        }

        // Animations complete at once: the next turn of the main loop moves every running animation to
        // its end, then its finished and repeat callbacks run as on a phone; a repeated one runs again
        // each frame (16 ms).
        class NoAnimations : Ticker
        {
            System.Threading.Timer frames;
            protected override void EnableTimer()
            {
                MainLoop.Post(() => SendSignals(1_000_000L));
                frames = new System.Threading.Timer(_ => MainLoop.Post(() => SendSignals(1_000_000L)), null, 16, 16);
            }
            protected override void DisableTimer() { frames?.Dispose(); frames = null; }
        }

        class Resources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                var dictionary = new ResourceDictionary();
                foreach (var key in new[] { Device.Styles.TitleStyleKey, Device.Styles.SubtitleStyleKey, Device.Styles.BodyStyleKey,
                    Device.Styles.CaptionStyleKey, Device.Styles.ListItemTextStyleKey, Device.Styles.ListItemDetailTextStyleKey })
                    dictionary[key] = new Style(typeof(Label));
                return dictionary;
            }
        }
    }
}

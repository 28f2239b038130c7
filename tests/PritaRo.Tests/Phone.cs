using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PritaRo.SourceCode.Eula;
using StandIn;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PritaRo.Tests
{
    /// <summary>The phone the tests run on: the app started through MainActivity on the Android stand-in, on its own main thread.</summary>
    public static class Phone
    {
        [System.Runtime.InteropServices.DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        static readonly List<string> printed = new List<string>();

        /// <summary>
        /// The phone's settings and the web, set before any test runs: TLS in this process then trusts the
        /// web-services stand-in's CA from the start, as for a process started with SSL_CERT_FILE.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Settings()
        {
            // The phone is on the recorder's Wi-Fi, and the recorder is the stand-in on loopback.
            Environment.SetEnvironmentVariable("PRITARO_WIFI_SSID", "MN66");
            // (another loopback address may be given, so that two test runs on one machine don't share the recorder's ports)
            Environment.SetEnvironmentVariable("PRITARO_NVR_ADDRESS", Environment.GetEnvironmentVariable("PRITARO_NVR_ADDRESS") ?? "127.0.0.20");
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pritaro-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PRITARO_DATA_DIR", dir);
            // The web is the web-services stand-in, reached through its proxy and trusted through its CA.
            Web.StateDir = System.IO.Path.Combine(dir, "web");
            Web.Start();
            foreach (var proxy in new[] { "http_proxy", "https_proxy" })
                Environment.SetEnvironmentVariable(proxy, "http://127.0.0.1:" + Web.Port);
            Environment.SetEnvironmentVariable("no_proxy", Environment.GetEnvironmentVariable("PRITARO_NVR_ADDRESS") + ",127.0.0.1,localhost");
            // OpenSSL reads SSL_CERT_FILE from the process's own environment, as if the tests were started with it.
            setenv("SSL_CERT_FILE", Web.CaBundleFile, 1);
        }

        static readonly Lazy<bool> started = new Lazy<bool>(() =>
        {
            Log.Printed += line => { lock (printed) { printed.Add(line); if (printed.Count > 30) printed.RemoveAt(0); } };
            var ready = new ManualResetEventSlim();
            Exception failure = null;
            var main = new Thread(() =>
            {
                try { Launcher.Start(typeof(PritaRo.Droid.MainActivity).Assembly); }
                catch (Exception e) { failure = e; }
                ready.Set();
                MainLoop.Run();
            }) { IsBackground = true, Name = "main" };
            main.Start();
            ready.Wait();
            if (failure != null)
                throw failure;
            return true;
        });

        /// <summary>The maker's web services (the stand-in, started with the phone).</summary>
        public static readonly StandIn.WebServices.WebServer Web = new StandIn.WebServices.WebServer("Guru-1234") { Port = 0, Log = null };

        static readonly Lazy<StandIn.Recorder.Recorder> recorder = new Lazy<StandIn.Recorder.Recorder>(() =>
        {
            var nvr = new StandIn.Recorder.Recorder(Environment.GetEnvironmentVariable("PRITARO_NVR_ADDRESS"), "Str0ng-pass");
            nvr.Start();
            return nvr;
        });

        /// <summary>The recorder the phone's Wi-Fi leads to (the stand-in, started once).</summary>
        public static StandIn.Recorder.Recorder Recorder => recorder.Value;

        public static T OnMain<T>(Func<T> func)
        {
            _ = started.Value;
            return MainLoop.Invoke(func);
        }

        /// <summary>
        /// Starts the app again, as after the user closed it once the splash was over. A new start is
        /// a new process on a phone, so the selected product, which the app keeps in a static, starts
        /// empty again.
        /// </summary>
        public static void Restart()
        {
            WaitFor(p => !(p is FirstAnimationPage));
            OnMain(() =>
            {
                App.SelectedProductType = new App.ProductType();
                return Launcher.Start(typeof(PritaRo.Droid.MainActivity).Assembly);
            });
        }

        /// <summary>The home page, past the EULA (accepted through its page when it is shown).</summary>
        public static MainHomePage Home()
        {
            if (OnMain(() => HeadlessPlatform.CurrentPage) is FirstAnimationPage || OnMain(() => HeadlessPlatform.CurrentPage) is EulaPage)
            {
                if (WaitFor(p => p is MainHomePage || p is EulaPage) is EulaPage eula)
                    Tap(eula, "Accept");
            }
            else
                OnMain(() => HeadlessPlatform.CurrentPage.Navigation.PopToRootAsync());
            return WaitFor<MainHomePage>();
        }

        /// <summary>Waits until the page on screen is a T, and returns it.</summary>
        public static T WaitFor<T>() where T : Page => (T)WaitFor(p => p is T);

        public static Page WaitFor(Func<Page, bool> match)
        {
            for (var end = DateTime.Now.AddSeconds(20); DateTime.Now < end; Thread.Sleep(50))
                if (OnMain(() => HeadlessPlatform.CurrentPage) is Page page && match(page))
                {
                    // The animations the page started as it appeared end on the next frames, before a user could tap.
                    Thread.Sleep(50);
                    return page;
                }
            lock (printed)
                throw new TimeoutException($"the page did not appear; on screen: {OnMain(() => HeadlessPlatform.CurrentPage)?.GetType().Name}; last lines:\n" + string.Join("\n", printed));
        }

        /// <summary>The lines printed (pages, alerts, outbox) while the action runs and until the condition holds on them (at most 30 s); only those starting with start, if given.</summary>
        public static List<string> Printed(Action act, Func<List<string>, bool> done, string start = "")
        {
            var lines = new List<string>();
            Action<string> record = line => { if (line.StartsWith(start)) lock (lines) lines.Add(line); };
            List<string> seen() { lock (lines) return lines.ToList(); }
            Log.Printed += record;
            try
            {
                act();
                for (var end = DateTime.Now.AddSeconds(30); DateTime.Now < end && !done(seen()); Thread.Sleep(50)) { }
            }
            finally { Log.Printed -= record; }
            return seen();
        }

        /// <summary>The alerts ("alert: Title | text") shown while the action runs and until the condition holds on them (by default until one is shown).</summary>
        public static List<string> Alerts(Action act, Func<List<string>, bool> done = null) => Printed(act, done ?? (a => a.Count > 0), "alert:");

        /// <summary>Selects the menu row with this name on the page, as a user taps it.</summary>
        public static void SelectRow(Page menu, string name) => OnMain(() =>
        {
            var list = Find<ListView>(menu, l => true);
            list.SelectedItem = ((IEnumerable<FunctionsList>)list.ItemsSource).First(f => f.Name == name);
            return 0;
        });

        /// <summary>The names of the menu rows the page shows.</summary>
        public static List<string> MenuNames(Page menu) =>
            OnMain(() => ((IEnumerable<FunctionsList>)Find<ListView>(menu, l => true).ItemsSource).Select(f => f.Name).ToList());

        /// <summary>Starts the app with this product selected (null keeps the stored one) and opens these menu rows from home.</summary>
        public static Page Open(string product, params string[] rows)
        {
            if (product != null)
                OnMain(() => { DatabaseHandler.LastSelectedProductType.SetLastProductType(product); return 0; });
            Restart();
            Page page = Home();
            foreach (var row in rows)
            {
                var current = page;
                SelectRow(current, row);
                page = WaitFor(p => p != current);
            }
            return page;
        }

        /// <summary>The seeded partner-portal login, stored as after a login; ForgetLogin removes it.</summary>
        public static void StoreLogin() => OnMain(() => { DatabaseHandler.PartnersPortalCredentialsHandler.UpdateUserCredentials("installer@example.com", "Guru-1234", "installer@example.com"); JsonTokenHandler.ResetToken(); return 0; });

        /// <summary>Types the portal login on the login page and taps Login, as a user would; returns the alerts of the tap.</summary>
        public static List<string> LogIn(PartnersPortalLoginPage login, string user = "installer@example.com", string password = "Guru-1234")
        {
            OnMain(() =>
            {
                login.FindByName<Entry>("UserNameEntry").Text = user;
                login.FindByName<Entry>("PasswordEntry").Text = password;
                return 0;
            });
            return Alerts(() => Tap(login, "Login"));
        }

        /// <summary>No recorder session or admin password kept from an earlier test, as in an app started anew.</summary>
        public static void ForgetRecorderSession() => OnMain(() => { PritaRo.SourceCode.AuditReport.AuditUtilities.MainDeviceSession = ""; App.provisioningPass = ""; return 0; });

        public static void ForgetLogin() => OnMain(() => { DatabaseHandler.PartnersPortalCredentialsHandler.DeleteUserCredentials(); JsonTokenHandler.ResetToken(); return 0; });

        /// <summary>Taps the button with this text on the page, as a user would.</summary>
        public static void Tap(Page page, string text) => OnMain(() =>
        {
            Find<Button>(page, b => b.Text == text).SendClicked();
            return 0;
        });

        /// <summary>Taps a view through its tap gesture, as a user would.</summary>
        public static void Tap(View view) => OnMain(() =>
        {
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
            return 0;
        });

        public static T Find<T>(Element root, Func<T, bool> match) where T : Element =>
            OnMain(() => Descendants(root).OfType<T>().First(match));

        static IEnumerable<Element> Descendants(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));
    }
}

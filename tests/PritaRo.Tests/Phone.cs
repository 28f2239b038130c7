using System;
using System.Linq;
using System.Threading;
using StandIn;
using Xamarin.Forms;

namespace PritaRo.Tests
{
    /// <summary>The phone the tests run on: the app started through MainActivity on the Android stand-in, on its own main thread.</summary>
    public static class Phone
    {
        static readonly Lazy<bool> started = new Lazy<bool>(() =>
        {
            Environment.SetEnvironmentVariable("PRITARO_DATA_DIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pritaro-tests-" + Guid.NewGuid().ToString("N")));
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

        public static T OnMain<T>(Func<T> func)
        {
            _ = started.Value;
            return MainLoop.Invoke(func);
        }

        /// <summary>Waits until the page on screen is a T, and returns it.</summary>
        public static T WaitFor<T>(int seconds = 20) where T : Page
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(50))
                if (OnMain(() => HeadlessPlatform.CurrentPage) is T page)
                    return page;
            throw new TimeoutException($"{typeof(T).Name} did not appear; on screen: {OnMain(() => HeadlessPlatform.CurrentPage)?.GetType().Name}");
        }

        /// <summary>Taps the button with this text on the page, as a user would.</summary>
        public static void Tap(Page page, string text) => OnMain(() =>
        {
            Find<Button>(page, b => b.Text == text).SendClicked();
            return 0;
        });

        public static T Find<T>(Element root, Func<T, bool> match) where T : Element =>
            Descendants(root).OfType<T>().First(match);

        static System.Collections.Generic.IEnumerable<Element> Descendants(Element e) =>
            new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));
    }
}

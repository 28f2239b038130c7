using System;
using System.Threading;
using StandIn;

namespace PritaRo.Tests
{
    /// <summary>The phone the tests run on: the Android stand-in with Forms initialised on its own main thread.</summary>
    public static class Phone
    {
        static readonly Lazy<bool> started = new Lazy<bool>(() =>
        {
            Environment.SetEnvironmentVariable("PRITARO_DATA_DIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pritaro-tests-" + Guid.NewGuid().ToString("N")));
            typeof(PritaRo.Droid.AppleService).Assembly.GetTypes();
            var ready = new ManualResetEventSlim();
            var main = new Thread(() =>
            {
                Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
                ready.Set();
                MainLoop.Run();
            }) { IsBackground = true, Name = "main" };
            main.Start();
            ready.Wait();
            return true;
        });

        public static T OnMain<T>(Func<T> func)
        {
            _ = started.Value;
            return MainLoop.Invoke(func);
        }
    }
}

/*
 * Tests how the activity's backgrounding and foregrounding affect the app. One test checks that
 * backgrounding during the splash ends it. The other checks that coming back takes back a URI read
 * grant given to another package.
 */
using System;
using System.Linq;
using System.Threading;
using StandIn;
using Xunit;

namespace PritaRo.Tests
{
    public class LifecycleTests
    {
        [Fact]
        public void LeavingDuringTheSplashEndsIt()
        {
            Phone.Home();
            // The relaunch below must start from a finished splash.
            Phone.WaitFor(p => !(p is FirstAnimationPage));
            var onSplash = Phone.OnMain(() =>
            {
                // Starting the activity again on the main thread shows the splash anew.
                var activity = Launcher.Start(typeof(PritaRo.Droid.MainActivity).Assembly);
                var splash = HeadlessPlatform.CurrentPage is FirstAnimationPage;
                Launcher.Background(activity);
                // Backgrounding while the splash shows must already replace the main page with
                // RootPage.
                Assert.IsType<RootPage>(App.thisApp.MainPage);
                Launcher.Foreground(activity);
                return splash;
            });
            Assert.True(onSplash);
            Phone.WaitFor<MainHomePage>();
        }

        [Fact]
        public void ComingBackTakesBackTheGrantOfAFileHandedToAnotherApp()
        {
            Phone.Home();
            var uri = Android.Net.Uri.Parse("content://com.zensalix.pritaro.fileprovider/files/guru_temp/report.pdf");
            Phone.OnMain(() =>
            {
                PritaRo.Droid.MainActivity.mainActivity.GrantUriPermission("com.example.mail", uri, Android.Content.ActivityFlags.GrantReadUriPermission);
                App.targetUri = uri;
                App.targetType = "application/pdf";
                Launcher.Background(PritaRo.Droid.MainActivity.mainActivity);
                Launcher.Foreground(PritaRo.Droid.MainActivity.mainActivity);
                return 0;
            });
            // The grant list is read under its lock, as the app may change it from another thread.
            Func<bool> granted = () => { lock (Android.Content.Context.UriGrants) return Android.Content.Context.UriGrants.Any(g => g.Contains(uri.ToString())); };
            // Right after coming back, the grant is still present.
            Assert.True(granted());
            // Polls every 100 ms for up to 10 s for the grant to be removed.
            for (var end = DateTime.Now.AddSeconds(10); DateTime.Now < end && granted(); Thread.Sleep(100)) { }
            Assert.False(granted());
            // The target statics are cleared so later tests do not find a file handed out.
            Phone.OnMain(() => { App.targetUri = null; App.targetType = ""; return 0; });
        }
    }
}

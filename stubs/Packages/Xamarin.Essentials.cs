// Stand-in for Xamarin.Essentials (the served build is a reference assembly whose calls throw on .NET):
// the device is an Android phone at StandIn.DeviceSettings.SdkInt; a URL opened is written to the outbox.
// The app asks Essentials for no permission, so Platform has nothing to set up or answer.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public sealed class DevicePlatform
    {
        public static readonly DevicePlatform Android = new DevicePlatform();

        DevicePlatform() { }
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static Version Version => Release(StandIn.DeviceSettings.SdkInt);

        // The Android release of an API level, as Build.VERSION.Release reports it.
        static Version Release(int sdk) => sdk switch
        {
            >= 33 => new Version(sdk - 20, 0),
            >= 31 => new Version(12, 0),
            >= 28 => new Version(sdk - 19, 0),
            27 => new Version(8, 1),
            26 => new Version(8, 0),
            25 => new Version(7, 1),
            24 => new Version(7, 0),
            23 => new Version(6, 0),
            22 => new Version(5, 1),
            21 => new Version(5, 0),
            _ => new Version(4, Math.Clamp(sdk - 15, 0, 4)),
        };
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            StandIn.Outbox.Send("url", uri.ToString());
            return Task.CompletedTask;
        }
    }

    public static class Platform
    {
        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) { }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}

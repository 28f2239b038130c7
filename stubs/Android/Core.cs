// Stand-in for Mono.Android's core types (Java.Lang.Object and casts, Context, Activity, Application, Bundle,
// permissions): plain objects, no Java VM. Setters keep their values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => (TResult)instance;
    }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject
    {
        /// <summary>
        /// Dispose frees nothing here, as there is no Java peer; in Mono.Android it releases the
        /// object's Java handle.
        /// </summary>
        public void Dispose() { }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard", WifiService = "wifi", WindowService = "window";

        /// <summary>Every intent an activity was started with, and every URI permission granted (until revoked), in order.</summary>
        public static readonly List<Intent> StartedActivities = new List<Intent>();
        public static readonly List<string> UriGrants = new List<string>();

        static Java.Lang.Object clipboard, wifi, window;

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public Res.AssetManager Assets { get; } = new Res.AssetManager();

        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            ClipboardService => clipboard ??= new ClipboardManager(),
            WifiService => wifi ??= new Android.Net.Wifi.WifiManager(),
            WindowService => window ??= new Android.Views.WindowManagerImpl(),
            _ => null,
        };

        public Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(Directory.CreateDirectory(Path.Combine(StandIn.DeviceSettings.DataDir, "files", type ?? "")).FullName);

        /// <summary>
        /// This never throws: Android raises ActivityNotFoundException when no app handles the
        /// intent, while this stub only records and sends it.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            lock (StartedActivities)
                StartedActivities.Add(intent);
            var extras = intent.Extras.Select(e => $"\n{e.Key}: {(e.Value is string[] a ? string.Join(", ", a) : e.Value)}");
            var files = new[] { intent.Data, intent.Extras.GetValueOrDefault(Intent.ExtraStream) as Android.Net.Uri }
                .Select(uri => uri?.FilePath).Where(file => file != null).ToArray();
            StandIn.Outbox.Send("intent", $"{intent.Action} {intent.Data} {intent.Type}".TrimEnd() + string.Concat(extras), files);
        }

        public void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags)
        {
            lock (UriGrants)
                UriGrants.Add($"{toPackage} {uri} {modeFlags}");
        }

        /// <summary>
        /// This drops every grant for the URI, whatever its mode flags; Android revokes only the
        /// modes passed.
        /// </summary>
        public void RevokeUriPermission(Android.Net.Uri uri, ActivityFlags modeFlags)
        {
            lock (UriGrants)
                UriGrants.RemoveAll(grant => grant.Split(' ')[1] == uri.ToString());
        }
    }
}

namespace Android.App
{
    public partial class Application : Android.Content.Context
    {
        static Application context;

        /// <summary>The one application object of the process.</summary>
        public static Android.Content.Context Context => context ??= new Application();
    }

    public partial class Activity : Android.Content.Context
    {
        public Application Application => (Application)Android.App.Application.Context;

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        public ActionBar ActionBar { get; } = new ActionBar();

        public Android.Views.IWindowManager WindowManager => (Android.Views.IWindowManager)GetSystemService(WindowService);

        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }

        /// <summary>
        /// These bodies are empty, so an override that skips the base call goes unnoticed; Android
        /// throws SuperNotCalledException for that.
        /// </summary>
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnRestart() { }
        protected virtual void OnDestroy() { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        /// <summary>The stand-in's user grants every permission asked for, at once.</summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, p => Android.Content.PM.Permission.Granted));
    }

    public class ActionBar : Java.Lang.Object
    {
        public void SetIcon(Android.Graphics.Drawables.Drawable icon) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }
}

// Stand-in for Android's launcher: plays Android's part and no more. It creates the activity marked
// MainLauncher, calls OnCreate and OnResume, and runs the main loop until the app quits, crashes or
// the user stops the program (Ctrl-C). Compiled into the app's head project, whose Main it is.
using System;
using System.Linq;
using System.Reflection;

namespace StandIn
{
    public static class Launcher
    {
        public static int Main(string[] args)
        {
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; MainLoop.Quit(); };
            if (Start(Assembly.GetExecutingAssembly()) == null)
                return 2;
            MainLoop.Run();
            return MainLoop.Crash == null ? 0 : 1;
        }

        /// <summary>Creates the main launcher activity of the assembly and calls OnCreate and OnResume on the calling thread.</summary>
        public static Android.App.Activity Start(Assembly app)
        {
            var type = app.GetTypes().SingleOrDefault(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
            if (type == null)
            {
                Log.Print("start: no activity marked MainLauncher is in this build (see README: parts left out)");
                return null;
            }
            var activity = (Android.App.Activity)Activator.CreateInstance(type);
            Log.Print("start: " + type.FullName);
            Call(activity, "OnCreate", new object[] { null });
            Call(activity, "OnResume", new object[0]);
            return activity;
        }

        /// <summary>The user leaves the app (Home): Android pauses and stops its activity.</summary>
        public static void Background(Android.App.Activity activity)
        {
            Call(activity, "OnPause", new object[0]);
            Call(activity, "OnStop", new object[0]);
        }

        /// <summary>The user comes back to the app: Android restarts and resumes its activity.</summary>
        public static void Foreground(Android.App.Activity activity)
        {
            Call(activity, "OnRestart", new object[0]);
            Call(activity, "OnResume", new object[0]);
        }

        static void Call(object target, string name, object[] args)
        {
            try
            {
                typeof(Android.App.Activity).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}

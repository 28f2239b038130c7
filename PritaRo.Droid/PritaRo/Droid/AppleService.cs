/*
 * Gives shared code access to the Android clipboard and the system settings screen through its
 * DependencyService registration. SetClipboard replaces the primary clip with plain text and
 * swallows any exception, so callers get no failure signal. OpenSettings launches the general
 * settings screen.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.Res;

using Xamarin.Forms;


[assembly: Xamarin.Forms.Dependency(typeof(PritaRo.Droid.AppleService))]

namespace PritaRo.Droid
{
    public class AppleService : IAppleService
    {
        public void SetClipboard (string textToSet)
        {
            try
            {
                ClipboardManager clipboard = (ClipboardManager) Android.App.Application.Context.GetSystemService(Context.ClipboardService);
                ClipData clip = ClipData.NewPlainText("Copied Text", textToSet);
                clipboard.PrimaryClip = clip;
            }
            catch(Exception)
            {

            }
        }

        public void OpenSettings ()
        {
            var intent = new Intent(Android.Provider.Settings.ActionSettings);
            // NewTask is required because the activity is started from the application context,
            // not from an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}

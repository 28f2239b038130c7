/*
 * Page renderer whose constructor sets the hosting activity's soft input mode to AdjustPan.
 * Showing the keyboard then pans the window to the focused field instead of resizing the page. The
 * Context given must be an Activity.
 */
using Android.Content;
using Android.Content.PM;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PritaRo;
using PritaRo.Droid;

[assembly: ExportRenderer(typeof(PritaRo.CustomPortraitOnlyContentPage), typeof(CustomPortraitOnlyContentPageRenderer))]

namespace PritaRo.Droid
{
    public class CustomPortraitOnlyContentPageRenderer : PageRenderer
    {
        public CustomPortraitOnlyContentPageRenderer(Context context) : base(context)
        {            
                var activity = (Context as Android.App.Activity);
                activity.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustPan);
            
        }
    }
}

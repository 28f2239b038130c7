/*
 * Page renderer whose constructor sets the hosting activity's window to AdjustPan. Showing the
 * keyboard then pans the window to keep the focused field visible instead of resizing the layout.
 * The Context passed in must be an Activity.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PritaRo;
using PritaRo.Droid;

[assembly: ExportRenderer(typeof(PritaRo.CustomContentPage), typeof(CustomContentPageRenderer))]

namespace PritaRo.Droid
{
    public class CustomContentPageRenderer : PageRenderer
    {
        public CustomContentPageRenderer(Context context) : base(context)
        {           
                var activity = (Context as Android.App.Activity);
                activity.Window.SetSoftInputMode(SoftInput.AdjustPan);         
        }
    }
}

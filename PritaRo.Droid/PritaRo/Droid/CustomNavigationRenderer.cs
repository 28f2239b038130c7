/*
 * Navigation renderer, registered for MainTabbedPage, that hides the activity's action bar icon by
 * replacing it with a transparent drawable each time an element is attached. When the activity has
 * no native action bar, nothing is changed.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PritaRo;
using PritaRo.Droid;

[assembly: ExportRenderer(typeof(PritaRo.MainTabbedPage), typeof(CustomNavigationRenderer))]

namespace PritaRo.Droid
{
    internal class CustomNavigationRenderer : NavigationRenderer
    {
        public CustomNavigationRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);

            var actionBar = ((Android.App.Activity)Context).ActionBar;
            if (actionBar != null)
            {
                actionBar.SetIcon(new ColorDrawable(Android.Graphics.Color.Transparent));
            }

        }
    }
}

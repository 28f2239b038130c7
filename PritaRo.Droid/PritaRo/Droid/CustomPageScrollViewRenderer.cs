/*
 * A scroll view renderer that adds nothing to ScrollViewRenderer: the constructor and
 * OnElementChanged only call the base.
 */
using Android.Content;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace PritaRo.Droid
{
    public class CustomPageScrollViewRenderer : ScrollViewRenderer
    {
        public CustomPageScrollViewRenderer(Android.Content.Context context) : base(context)
        {

        }


        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

        }
    }
}

/*
 * A label renderer that only passes the Android context to LabelRenderer.
 */
using Android.Content;

using Xamarin.Forms.Platform.Android;

namespace PritaRo.Droid
{
    class CustomLabelTitleRenderer : LabelRenderer
    {

        public CustomLabelTitleRenderer(Context context) : base(context)
        {

        }

    }
}

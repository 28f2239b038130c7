/*
 * Android renderer that restyles each CustomButton once, when its native control is created. It
 * applies a blue two-tone gradient with 8-pixel corners and a 5-pixel border, title-cased text,
 * wider horizontal padding and a greyed look when disabled. Nothing here runs on later property
 * changes, so Text or IsEnabled set afterwards is not re-cased or re-greyed by this code.
 */
using System.Globalization;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using PritaRo;
using PritaRo.Droid;

[assembly: ExportRenderer(typeof(PritaRo.CustomButton), typeof(CustomButtonRenderer))]

namespace PritaRo.Droid
{
    internal class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);



            if (Control != null)
            {
                GradientDrawable gradient = new GradientDrawable(GradientDrawable.Orientation.RightLeft, new int[]{
                                           Color.Rgb(151, 169, 193),
                                           Color.Rgb(65, 97, 141) });
                gradient.SetCornerRadius(8);
                gradient.SetShape(ShapeType.Rectangle);
                // The border colour is chosen from Enabled as it is at this moment only.
                gradient.SetStroke(5, Control.Enabled ? Color.Black : Color.DarkGray);

                Control.SetIncludeFontPadding(true);

                // Uses the current culture's casing rules, e.g. "save changes" becomes "Save
                // Changes"; words already all in capitals are left as they are.
                Control.Text = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Control.Text);

                var button = (Android.Widget.Button)GetChildAt(0);
                if (button != null)
                {
                    // Adds 10 pixels to the left and right padding of the first child, keeping the
                    // vertical padding.
                    button.SetPadding(button.PaddingLeft + 10, button.PaddingTop, button.PaddingRight + 10, button.PaddingBottom);
                    button.Gravity = GravityFlags.Center;
                }

                Control.Background = gradient;
                if (!Control.Enabled)
                {
                    Control.SetTextColor(Color.DarkGray);
                }
            }
        }

    }
}

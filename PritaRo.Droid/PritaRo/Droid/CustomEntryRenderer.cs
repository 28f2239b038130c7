/*
 * Android renderer that gives CustomEntry a black 5-pixel border, black vertically centred text
 * with an end ellipsis, tighter vertical padding and a device-dependent text size. It turns off
 * keyboard suggestions. It also copies the element's AndroidHint to the native hint, both at
 * creation and when that property changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform;
using Xamarin.Forms.Platform.Android;
using PritaRo;
using PritaRo.Droid;

[assembly: ExportRenderer(typeof(PritaRo.CustomEntry), typeof(CustomEntryRenderer))]

namespace PritaRo.Droid
{
    internal class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                var editText = (EditText)GetChildAt(0);
                editText.SetTextColor(Xamarin.Forms.Color.Black.ToAndroid());
                editText.Gravity = GravityFlags.CenterVertical;

                if (editText != null)
                {
                    // Adds 10 pixels on the left and halves the top and bottom padding, e.g. 20
                    // pixels top and bottom become 10 each.
                    editText.SetPadding(editText.PaddingLeft + 10, editText.PaddingTop / 2, editText.PaddingRight, editText.PaddingBottom / 2);
                }

                Control.Ellipsize = TextUtils.TruncateAt.End;

                var gd = new GradientDrawable();
                gd.SetShape(ShapeType.Rectangle);
                gd.SetStroke(5, Xamarin.Forms.Color.Black.ToAndroid());


                Control.Background = gd;


                // Text size in scale-independent pixels: 24 on tablets, 16 otherwise.
                int val = Device.Idiom == TargetIdiom.Tablet ? 24 : 16;

                Control.SetTextSize(ComplexUnitType.Sp, val);
               
                var customEntry = (CustomEntry)Element;
                if (customEntry != null)
                {
                    // OR-ing the flag keeps the keyboard class the base renderer already chose,
                    // such as numeric, and only adds the no-suggestions flag.
                    Control.InputType = Control.InputType | InputTypes.TextFlagNoSuggestions;
                    // An empty AndroidHint leaves the current hint unchanged.
                    if (customEntry.AndroidHint != "")
                    {
                        Control.Hint = customEntry.AndroidHint;
                    }
                }
            }

        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == CustomEntry.AndroidHintProperty.PropertyName)
            {
                var customEntry = (CustomEntry)Element;
                if (customEntry != null && Control != null)
                {
                    // Unlike the creation path, a change here also sets the hint colour to dark
                    // grey. An empty value leaves the previous hint in place.
                    if (customEntry.AndroidHint != "")
                    {
                        Control.Hint = customEntry.AndroidHint;
                        Control.SetHintTextColor(Xamarin.Forms.Color.DarkGray.ToAndroid());
                    }
                }
            }

        }
    }
}

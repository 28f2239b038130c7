/*
 * Android renderer for CustomLabel that caps the line count with an end ellipsis, sets a
 * device-dependent text size and can centre the text horizontally. Text changes go straight to the
 * native TextView without the base renderer. Every other property change goes through the base
 * first, then CenterGravity is re-applied if that was the property that changed.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PritaRo;
using PritaRo.Droid;

[assembly: ExportRenderer(typeof(PritaRo.CustomLabel), typeof(CustomLabelRenderer))]

namespace PritaRo.Droid
{
    internal class CustomLabelRenderer : LabelRenderer
    {
        public CustomLabelRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            base.OnElementChanged(e);

            if(Control != null)
            {
                // MaxLines is taken from the element once, at creation. Text beyond that many
                // lines is cut with an ellipsis at the end.
                Control.SetMaxLines(((CustomLabel)Element).MaxLines);
                Control.Ellipsize = Android.Text.TextUtils.TruncateAt.End;

                int val = Device.Idiom == TargetIdiom.Tablet ? 24 : 16;

                Control.SetTextSize(Android.Util.ComplexUnitType.Sp, val);

                if (Element != null)
                {
                    var centerGravity = ((CustomLabel)Element).CenterGravity;
                    if (Control != null && centerGravity == true)
                    {
                        // Assigning the gravity replaces it entirely, so any vertical alignment is
                        // dropped. A false value leaves the gravity as it was rather than
                        // restoring it.
                        this.Control.Gravity = GravityFlags.CenterHorizontal;
                    }
                }
            }
        }


        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handler is skipped for Text, so the value is set on the TextView as plain
            // text.
            if (e.PropertyName == Label.TextProperty.PropertyName)
            {
                if (Control != null && Element != null)
                {
                    Control.SetText(((CustomLabel)Element).Text, Android.Widget.TextView.BufferType.Normal);
                }
            }
            else
            {
                base.OnElementPropertyChanged(sender, e);

                if (e.PropertyName == CustomLabel.CenterGravityProperty.PropertyName)
                {
                    if (Element != null)
                    {
                        var centerGravity = ((CustomLabel)Element).CenterGravity;
                        if (Control != null && centerGravity == true)
                        {
                            this.Control.Gravity = GravityFlags.CenterHorizontal;
                        }
                    }
                }
            }
        }
    }
}

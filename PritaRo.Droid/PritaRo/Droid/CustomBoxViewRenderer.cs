/*
 * Android renderer that draws a CustomBoxView as a GradientDrawable background. The background is
 * built from the element's fill colour, corner radius and border settings. OnElementChanged
 * applies a fixed radius at once. A BorderRadius of -1 only sets the toMakeRounded flag, because a
 * fully rounded shape needs the view's size, which is unknown until layout.
 * OnElementPropertyChanged consumes that flag on the first change it sees once Width and Height
 * are positive. It also rebuilds the whole background whenever the colour, radius or border width
 * changes.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using PritaRo;
using PritaRo.Droid;

[assembly: ExportRenderer(typeof(PritaRo.CustomBoxView), typeof(CustomBoxViewRenderer))]

namespace PritaRo.Droid
{
    public class CustomBoxViewRenderer : BoxRenderer
    {
        /// <summary>
        /// Set when BorderRadius is -1 and cleared once the size-based rounded background has been
        /// drawn, so that rounding happens at most once per setting of the flag.
        /// </summary>
        bool toMakeRounded;

        public CustomBoxViewRenderer(Context context) : base(context)
        {
        }


        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);
            var TypedElement = (CustomBoxView)Element;
            if (TypedElement == null)
            {
                return;
            }
            // A radius of 0 leaves the default BoxView drawing untouched. Any other value except
            // -1 goes to SetCornerRadius as raw pixels.
            if (TypedElement.BorderRadius != 0)
            {
                if (TypedElement.BorderRadius == -1)
                {
                    toMakeRounded = true;
                    return;
                }

                // Both gradient stops use the same colour, so the drawable is a solid fill that
                // carries rounded corners and a stroke.
                GradientDrawable gradient = new GradientDrawable(GradientDrawable.Orientation.LeftRight, new int[]{
                                           TypedElement.CurrentBoxColor.ToAndroid(),
                                           TypedElement.CurrentBoxColor.ToAndroid() });

                gradient.SetCornerRadius(TypedElement.BorderRadius);
                gradient.SetStroke(TypedElement.BorderWidth, TypedElement.BoxBorderColor.ToAndroid());

                this.Background = gradient;

            }
        }


        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Element == null)
            {
                return;
            }

            var TypedElement = (CustomBoxView)Element;
            // Checked on every property change, not only size changes, so the deferred rounding
            // fires on the first notification after layout gives the view a positive size.
            if (toMakeRounded == true)
            {
                if (TypedElement.Width > 0 && TypedElement.Height > 0)
                {
                    // The corner radius is twice the smaller side, e.g. a 40 by 60 view gets 80.
                    // That is more than any corner of that view can need, so the shape comes out
                    // fully rounded.
                    var radius = (float)System.Math.Min(TypedElement.Width, TypedElement.Height);
                    GradientDrawable gradient = null;
                    // When NotTransparent is false only the 2-pixel black stroke shows, giving an
                    // outlined ring with a transparent centre.
                    if (TypedElement.NotTransparent == false)
                    {
                        gradient = new GradientDrawable(GradientDrawable.Orientation.LeftRight, new int[]{
                                           Android.Graphics.Color.Transparent,
                                           Android.Graphics.Color.Transparent });
                    }
                    else
                    {
                        gradient = new GradientDrawable(GradientDrawable.Orientation.LeftRight, new int[]{
                                           TypedElement.CurrentBoxColor.ToAndroid(),
                                           TypedElement.CurrentBoxColor.ToAndroid() });
                    }

                    gradient.SetCornerRadius(radius * 2);
                    gradient.SetStroke(2, Android.Graphics.Color.Black);

                    this.Background = gradient;
                    toMakeRounded = false;
                }
            }

            // Each branch replaces the background with a new drawable. A colour change uses
            // CurrentBoxWidth times two as the radius and sets no stroke, so any border drawn
            // earlier is dropped.
            if (e.PropertyName == CustomBoxView.CurrentBoxColorProperty.PropertyName)
            {
                GradientDrawable gradient = new GradientDrawable(GradientDrawable.Orientation.LeftRight, new int[]{
                                           TypedElement.CurrentBoxColor.ToAndroid(),
                                         TypedElement.CurrentBoxColor.ToAndroid() });
                gradient.SetCornerRadius(TypedElement.CurrentBoxWidth * 2);
                this.Background = gradient;
            }

            else if (e.PropertyName == CustomBoxView.BorderRadiusProperty.PropertyName)
            {
                GradientDrawable gradient = new GradientDrawable(GradientDrawable.Orientation.LeftRight, new int[]{
                                           TypedElement.CurrentBoxColor.ToAndroid(),
                                           TypedElement.CurrentBoxColor.ToAndroid() });
                gradient.SetCornerRadius(TypedElement.BorderRadius);
                gradient.SetStroke(TypedElement.BorderWidth, TypedElement.BoxBorderColor.ToAndroid());
                this.Background = gradient;
            }
            else if (e.PropertyName == CustomBoxView.BorderWidthProperty.PropertyName)
            {
                GradientDrawable gradient = new GradientDrawable(GradientDrawable.Orientation.LeftRight, new int[]{
                                           TypedElement.CurrentBoxColor.ToAndroid(),
                                           TypedElement.CurrentBoxColor.ToAndroid() });
                gradient.SetCornerRadius(TypedElement.BorderRadius);
                gradient.SetStroke(TypedElement.BorderWidth, TypedElement.BoxBorderColor.ToAndroid());
                this.Background = gradient;
            }
        }
    }
}

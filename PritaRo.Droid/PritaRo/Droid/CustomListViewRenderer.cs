/*
 * Android renderer for CustomListView that sets the row divider from SeparatorHeight when the
 * native list is created, and keeps the vertical scrollbar permanently visible. A positive height
 * gives a green divider of that many pixels. Zero or less removes the divider.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PritaRo;
using PritaRo.Droid;

[assembly: ExportRenderer(typeof(PritaRo.CustomListView), typeof(CustomListViewRenderer))]

namespace PritaRo.Droid
{
    public class CustomListViewRenderer : ListViewRenderer
    {
        public CustomListViewRenderer(Context context) : base (context)
        {
        }

        protected override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == CustomListView.NewListProperty.PropertyName)
            {
                var formsElement = (CustomListView)Element;
            }
            
           
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            var TypedElement = (CustomListView)Element;
            // Both the element and the native control must exist before styling. If either is
            // missing, the list keeps the base renderer's look.
            if (TypedElement == null)
            {
                return;
            }

            if (Control == null)
            {
                return;
            }

            if (TypedElement.SeparatorHeight > 0)
            {
                // DividerHeight is in raw pixels, so the same SeparatorHeight looks thinner on
                // denser screens.
                Control.DividerHeight = TypedElement.SeparatorHeight;
                Control.Divider = new ColorDrawable(Android.Graphics.Color.Green);        
            }
            else
            {
                Control.DividerHeight = 0;
                Control.Divider = null;                
            }

            // Dividers are also drawn after header views and before footer views.
            Control.SetFooterDividersEnabled(true);
           
            Control.SetHeaderDividersEnabled(true);

            // Turning off the scrolling cache and scrollbar fading keeps the vertical scrollbar
            // shown at all times.
            Control.ScrollingCacheEnabled = false;
            Control.VerticalScrollBarEnabled = true;
            Control.ScrollbarFadingEnabled = false;

        }
        
    }
}

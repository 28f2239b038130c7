/*
 * Extends WebView with six bindable properties: two doubles, three booleans and a string. Each
 * wrapper reads and writes its BindableProperty through GetValue and SetValue. All six default to
 * BindingMode.OneWayToSource, so a binding pushes the control's value out to the bound source
 * rather than the reverse. Nothing in this class acts on their values.
 */
using Xamarin.Forms;

namespace PritaRo
{
    public class CustomWebView : WebView
    {
        /// <summary>
        /// The default must be written as 0.0 rather than 0. BindableProperty.Create checks the
        /// default against typeof(double), and an int literal fails that check with an exception.
        /// </summary>
        public static readonly BindableProperty ForReloadProperty = BindableProperty.Create(nameof(CustomWebView.ForReload), typeof(double), typeof(CustomWebView),
            0.0, BindingMode.OneWayToSource);

        /// <summary>
        /// With OneWayToSource, setting ForReload on the control updates the bound source value.
        /// Changes made on the source side do not flow back into the control.
        /// </summary>
        public double ForReload
        {
            get
            {
                return (double)this.GetValue(CustomWebView.ForReloadProperty);
            }
            set
            {
                this.SetValue(CustomWebView.ForReloadProperty, value);
            }
        }

        /// <summary>
        /// This is declared the same way as ForReload: a double that defaults to 0.0 and flows out
        /// to its source.
        /// </summary>
        public static readonly BindableProperty ForRefreshProperty = BindableProperty.Create(nameof(CustomWebView.ForRefresh), typeof(double), typeof(CustomWebView),
            0.0, BindingMode.OneWayToSource);

        public double ForRefresh
        {
            get
            {
                return (double)this.GetValue(CustomWebView.ForRefreshProperty);
            }
            set
            {
                this.SetValue(CustomWebView.ForRefreshProperty, value);
            }
        }

        /// <summary>
        /// This boolean defaults to false until the control sets it, and each set is pushed to any
        /// bound source.
        /// </summary>
        public static readonly BindableProperty ToDisappearProperty = BindableProperty.Create(nameof(CustomWebView.ToDisappear), typeof(bool), typeof(CustomWebView),
            false, BindingMode.OneWayToSource);

        public bool ToDisappear
        {
            get
            {
                return (bool)this.GetValue(CustomWebView.ToDisappearProperty);
            }
            set
            {
                this.SetValue(CustomWebView.ToDisappearProperty, value);
            }
        }

        /// <summary>
        /// Declared like ToDisappear; the value only carries a flag, and this class does not change
        /// scrolling itself.
        /// </summary>
        public static readonly BindableProperty DisableScrollingProperty = BindableProperty.Create(nameof(CustomWebView.DisableScrolling), typeof(bool), typeof(CustomWebView),
            false, BindingMode.OneWayToSource);

        public bool DisableScrolling
        {
            get
            {
                return (bool)this.GetValue(CustomWebView.DisableScrollingProperty);
            }
            set
            {
                this.SetValue(CustomWebView.DisableScrollingProperty, value);
            }
        }

        public static readonly BindableProperty IsDocumentationProperty = BindableProperty.Create(nameof(CustomWebView.IsDocumentation), typeof(bool), typeof(CustomWebView),
            false, BindingMode.OneWayToSource);

        public bool IsDocumentation
        {
            get
            {
                return (bool)this.GetValue(CustomWebView.IsDocumentationProperty);
            }
            set
            {
                this.SetValue(CustomWebView.IsDocumentationProperty, value);
            }
        }

        /// <summary>
        /// The default is a string literal that matches typeof(string), so the type check in Create
        /// passes.
        /// </summary>
        public static readonly BindableProperty ImagePathProperty = BindableProperty.Create(nameof(CustomWebView.ImagePath), typeof(string), typeof(CustomWebView),
            "", BindingMode.OneWayToSource);

        public string ImagePath
        {
            get
            {
                return (string)this.GetValue(CustomWebView.ImagePathProperty);
            }
            set
            {
                this.SetValue(CustomWebView.ImagePathProperty, value);
            }
        }
    }
}

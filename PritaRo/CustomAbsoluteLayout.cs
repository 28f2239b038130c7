/*
 * An AbsoluteLayout subclass whose ThisLayout property returns the layout itself, with a bindable
 * property also registered under that name.
 */
using Xamarin.Forms;

namespace PritaRo
{
    public class CustomAbsoluteLayout : AbsoluteLayout
    {
        public CustomAbsoluteLayout()
        {
        }

        public AbsoluteLayout ThisLayout
        {
            get {return (this); }
        }

        public static readonly BindableProperty ThisLayoutProperty =BindableProperty.Create("ThisLayout", typeof(AbsoluteLayout), typeof(CustomAbsoluteLayout));
    }
}

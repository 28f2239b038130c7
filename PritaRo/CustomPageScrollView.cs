/*
 * A ScrollView whose VerticalIndicator property is simply another name for
 * VerticalScrollBarVisibility.
 */
using Xamarin.Forms;

namespace PritaRo
{
    public class CustomPageScrollView : ScrollView
    {
        public ScrollBarVisibility VerticalIndicator
        {
            get => VerticalScrollBarVisibility;
            set => VerticalScrollBarVisibility = value;
        }
    }
}

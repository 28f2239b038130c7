using Xamarin.Forms;

namespace PritaRo
{
    public class CustomPageScrollView : ScrollView
    {
        // A ScrollBarVisibility as a number: 0 Default, 1 Always, 2 Never.
        public int VerticalIndicator
        {
            get => (int)VerticalScrollBarVisibility;
            set => VerticalScrollBarVisibility = (ScrollBarVisibility)value;
        }
    }
}

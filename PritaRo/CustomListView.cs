/*
 * A ListView with two bindable settings, NewList (false by default) and SeparatorHeight (0 by
 * default), and with VerticalIndicator as a second name for the inherited scroll bar setting.
 */
using Xamarin.Forms;

namespace PritaRo
{
    public class CustomListView : ListView
    {
        public static readonly BindableProperty NewListProperty = BindableProperty.Create(nameof(NewList), typeof(bool), typeof(CustomListView), false);

        public bool NewList
        {
            get => (bool)GetValue(NewListProperty);
            set => SetValue(NewListProperty, value);
        }

        public static readonly BindableProperty SeparatorHeightProperty = BindableProperty.Create(nameof(SeparatorHeight), typeof(int), typeof(CustomListView), 0);

        public int SeparatorHeight
        {
            get => (int)GetValue(SeparatorHeightProperty);
            set => SetValue(SeparatorHeightProperty, value);
        }

        /// <summary>
        /// Keeps no state of its own: reading or writing it goes straight to
        /// VerticalScrollBarVisibility.
        /// </summary>
        public ScrollBarVisibility VerticalIndicator
        {
            get => VerticalScrollBarVisibility;
            set => VerticalScrollBarVisibility = value;
        }
    }
}

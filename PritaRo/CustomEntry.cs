/*
 * An Entry with a bindable string AndroidHint property; it defaults to "", so a hint never set
 * reads as empty, not null.
 */
using Xamarin.Forms;

namespace PritaRo
{
    public class CustomEntry : Entry
    {
        public static readonly BindableProperty AndroidHintProperty = BindableProperty.Create(nameof(AndroidHint), typeof(string), typeof(CustomEntry), "");

        public string AndroidHint
        {
            get => (string)GetValue(AndroidHintProperty);
            set => SetValue(AndroidHintProperty, value);
        }
    }
}

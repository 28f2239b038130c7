using Xamarin.Forms;

namespace PritaRo
{
    public class CustomLabel : Label
    {
        public CustomLabel()
        {
            // CustomLabelRenderer hands MaxLines to Android's SetMaxLines as is, which can't take
            // Label's default of -1 ("no limit").
            MaxLines = int.MaxValue;
        }

        public static readonly BindableProperty CenterGravityProperty = BindableProperty.Create(nameof(CenterGravity), typeof(bool), typeof(CustomLabel), false);

        public bool CenterGravity
        {
            get => (bool)GetValue(CenterGravityProperty);
            set => SetValue(CenterGravityProperty, value);
        }
    }
}

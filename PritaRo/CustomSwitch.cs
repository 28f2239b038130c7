using Xamarin.Forms;

namespace PritaRo
{
    public class CustomSwitch : Switch
    {
        /// <summary>
        /// OneWayToSource: the switch pushes its inverse to the bound source, and values set from
        /// the source are not taken back.
        /// </summary>
        public static readonly BindableProperty IsNotToggledProperty = BindableProperty.Create(nameof(CustomSwitch.IsNotToggled), typeof(bool), typeof(CustomSwitch), true, BindingMode.OneWayToSource);

        public bool IsNotToggled
        {
            get
            {
                return (bool)this.GetValue(CustomSwitch.IsNotToggledProperty);
            }
            set
            {
                this.SetValue(CustomSwitch.IsNotToggledProperty, value);
            }
        }


        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Mirrors each IsToggled change; before the first toggle change it keeps its default
            // of true, the inverse of the switch's initial off state.
            if (propertyName == Switch.IsToggledProperty.PropertyName)
            {
                this.IsNotToggled = !this.IsToggled;
            }
        }
    }
}

/*
 * A label that keeps a second, larger font size: while IncreasedFontSize is still zero, each
 * property change sets it to 1.6 times the current FontSize.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
	public class InformationCustomLabel : CustomLabel
	{

		public static readonly BindableProperty IncreasedFontSizeProperty = BindableProperty.Create(nameof(IncreasedFontSize), typeof(double), typeof(InformationCustomLabel), 0.0);


		public double IncreasedFontSize
		{
			get { return (double)GetValue(IncreasedFontSizeProperty); }
			set { SetValue(IncreasedFontSizeProperty, value); }
		}

		public InformationCustomLabel()
		{
			this.IncreasedFontSize = 0;
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			// Zero means not yet derived, so the value is fixed by the first positive FontSize.
			// For example, 15 gives 24. Setting IncreasedFontSize raises this method again, but it
			// is then non-zero, so it does not recurse.
			if (this.IncreasedFontSize == 0 && this.FontSize > 0)
			{
				this.IncreasedFontSize = this.FontSize * 1.6;
			}
		}


	}
}

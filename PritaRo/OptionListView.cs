/*
 * Defines a transparent list whose rows each show one bold black label, centred in its cell and
 * bound to the text property of SourceListObject items. OptionListCell positions the label with
 * RelativeLayout constraints that read the label's own size, and it forces a relayout whenever
 * that size changes.
 */
using Xamarin.Forms;

namespace PritaRo
{
	public class OptionListCell : ViewCell
	{
        CustomLabel optionLabel;
		public static void UpdateConstraintsBasedOnWidth(RelativeLayout layout, View view)
		{
			// The centring constraints read optionLabel.Width and Height, which are unknown before
			// measuring; forcing a layout on each size change recomputes the centred position.
			view.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == "Width")
				{
                    layout.ForceLayout();
				}
                if (e.PropertyName == "Height")
                {
                    layout.ForceLayout();
                }
            };
		}
		public OptionListCell()
		{
			optionLabel = new CustomLabel();
			optionLabel.TextColor = Color.Black;
            optionLabel.FontAttributes = FontAttributes.Bold;
            optionLabel.SetBinding(Label.TextProperty, "text");

            base.Height = this.RenderHeight;

            var optionListViewCell = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            optionListViewCell.Children.Add(optionLabel,
                                                 Constraint.RelativeToParent(parent => parent.Width / 2 - optionLabel.Width / 2),
                                                 Constraint.RelativeToParent(parent => parent.Height / 2 - optionLabel.Height / 2));
            

			UpdateConstraintsBasedOnWidth(optionListViewCell, optionLabel);

			View = optionListViewCell;

		}
	}

    public class SourceListObject
    {
        public string text { get; set; }
        public string action { get; set; }
    }

    public class OptionList : CustomListView
    {
        public OptionList()
        {
            BackgroundColor = Color.Transparent;
            Opacity = 1.0;
            DataTemplate dt = new DataTemplate(typeof(OptionListCell));
            ItemTemplate = dt;
            ItemSelected += (sender, e) =>
            {
                // SelectedItem is null when the selection is cleared, and returning here skips the
                // cast below in that case.
                if (e.SelectedItem == null)
                {
                    return;
                }
                var navType = ((SourceListObject)e.SelectedItem).action;
            };
            HasUnevenRows = true;
        }
    }
}

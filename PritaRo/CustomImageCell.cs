/*
 * Builds a list view whose rows are image cells that also carry a string action value. Each row's
 * action, text, detail and image are filled by data binding from the item's ActionToPerform, Name,
 * Details and Image properties, with white text on a transparent background.
 */
using System.IO;
using Xamarin.Forms;

namespace PritaRo
{
    public class MainPageImageCell : ImageCell
	{
		public MainPageImageCell()
		{}

        /// <summary>
        /// The CLR name ActionID differs from the field name, but the bindable property is
        /// registered under "ActionID".
        /// </summary>
        public string ActionID {
            get { return (string)GetValue(ActionToPerformProperty); }
            set { SetValue(ActionToPerformProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string until a binding supplies a value.
        /// </summary>
        public static readonly BindableProperty ActionToPerformProperty =
            BindableProperty.Create ("ActionID", typeof(string), typeof(MainPageImageCell), "");
	}

    public class MainPageListView : CustomListView
    {

        public MainPageListView()
        {
            DataTemplate listViewTemplate = new DataTemplate(typeof(MainPageImageCell));
            // Binds ActionID to the item's "ActionToPerform" property.
            listViewTemplate.SetBinding(MainPageImageCell.ActionToPerformProperty, "ActionToPerform");
            listViewTemplate.SetBinding(TextCell.TextProperty, "Name");
            // Colours are fixed values on the template rather than bindings, so every row is white
            // whatever its item holds.
            listViewTemplate.SetValue(TextCell.TextColorProperty, Color.White);
            listViewTemplate.SetBinding(TextCell.DetailProperty, "Details");
            listViewTemplate.SetValue(TextCell.DetailColorProperty, Color.White);
            listViewTemplate.SetBinding(ImageCell.ImageSourceProperty, "Image");
            // Each row the list creates is a new MainPageImageCell with these bindings applied to
            // its item.
            ItemTemplate = listViewTemplate;


            BackgroundColor = Color.Transparent;
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.CenterAndExpand;
        }
    }
}

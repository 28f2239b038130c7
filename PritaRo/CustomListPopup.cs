/*
 * Builds an overlay that starts hidden and shows a title and a selectable list of strings over a
 * dimmed background. SetListSource wraps each string in a SelectorListObject and binds the result
 * to the list. Tapping a row clears the selection and raises SelectedPopupItem with that row's
 * text. The overlay fills its parent absolute layout, and a translucent box spanning the whole
 * grid sits behind a white content box in the centre cell. The class has no show or hide method,
 * so its public fields let an owner toggle visibility and attach taps to the background.
 */
using Xamarin.Forms;
using System.Collections.Generic;

namespace PritaRo
{
    public class CustomListPopup : AbsoluteLayout
    {
        public delegate void SelectedItemHandler(string itemSelected);
        /// <summary>
        /// Raised with the chosen row's text, after the list selection has already been cleared.
        /// </summary>
        public event SelectedItemHandler SelectedPopupItem;
        SelectorListView listView;
        CustomButton closeButton;
        CustomLabelTitle titleLabel;
        /// <summary>
        /// These are public so an owner can restyle the popup or attach gestures to it;
        /// clickableBoxBackPopup is the one that covers every grid cell.
        /// </summary>
        public Grid gridPopup;
        StackLayout popupStackLayout;
        public CustomBoxView boxBackPopup;
        public CustomBoxView clickableBoxBackPopup;
        public StackLayout backgroundLayout;

        public CustomListPopup()
        {
            listView = new SelectorListView
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true
            };

            // Setting SelectedItem to null below fires ItemSelected again. The null check returns
            // early on that second call, so the event is raised once per tap, and the same row can
            // be picked again next time.
            listView.ItemSelected += (sender, e) => {
                if (listView.SelectedItem == null)
                    return;

                // The cast relies on ItemsSource holding only SelectorListObject items, which is
                // how SetListSource builds it.
                var selectedItem = ((SelectorListObject)listView.SelectedItem).text;
                listView.SelectedItem = null;
                this.SelectedPopupItem?.Invoke(selectedItem);
            };

            closeButton = new CustomButton
            {
                Text = "Close",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };

            titleLabel = new CustomLabelTitle
            {
                Text = "Title",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Blue,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Fill

            };

            backgroundLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Opacity = 0.3
            };

            // Starts hidden; it shows only when IsVisible is set from outside.
            IsVisible = false;

            gridPopup = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            // Three rows of 20, 60 and 20 star shares, and columns of 10, 80 and 10, frame the content
            // cell at row 1, column 1.
            gridPopup.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(20, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(60, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(20, GridUnitType.Star) },
            };

            gridPopup.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width=new GridLength(10, GridUnitType.Star)},
                new ColumnDefinition {Width=new GridLength(80, GridUnitType.Star)},
                new ColumnDefinition {Width=new GridLength(10, GridUnitType.Star)}
            };


            // This box spans all three rows and columns, so a tap anywhere outside the centre
            // content lands on it.
            clickableBoxBackPopup = new CustomBoxView
            {
                Color = Color.Black,
                Opacity = 0.1,
                BorderWidth = 0,
                BorderRadius = 6
            };

            boxBackPopup = new CustomBoxView
            {
                Color = Color.White,
                Opacity = 0.9,
                BorderWidth = 2,
                BorderRadius = 6
            };

            popupStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 2, 2, 2)
            };

            this.popupStackLayout.Children.Add(titleLabel);
            this.popupStackLayout.Children.Add(listView);

            // Add(view, left, right, top, bottom) with 0, 3, 0, 3 covers columns 0 to 2 and rows 0
            // to 2. It is added first so it draws beneath the later children.
            this.gridPopup.Children.Add(clickableBoxBackPopup, 0, 3, 0, 3);
            // Add(view, column, row) puts both the white backdrop and the content in the centre
            // cell. Adding them in this order keeps the backdrop under the content.
            this.gridPopup.Children.Add(boxBackPopup, 1, 1);
            this.gridPopup.Children.Add(this.popupStackLayout, 1, 1);


            // The proportional rectangle (0, 0, 1, 1) with AbsoluteLayoutFlags.All makes each
            // child fill the whole layout. The background at 0.3 opacity goes first, so the grid
            // draws over it.
            this.Children.Add(backgroundLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            this.Children.Add(gridPopup, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
        }

        public void SetTitle(string title)
        {
            this.titleLabel.Text = title;
        }

        /// <summary>
        /// Rebuilds the list from scratch on every call. An empty array shows no rows, and a null
        /// array throws in the foreach.
        /// </summary>
        public void SetListSource(string[] items)
        {
            List<SelectorListObject> list = new List<SelectorListObject>();

            foreach (string i in items)
            {
                list.Add(new SelectorListObject
                {
                    text = i
                });

            }

            // A plain List raises no change notifications, so the list view picks up the new items
            // only through this assignment.
            listView.ItemsSource = list;
        }
    }
}

/*
 * A ScrollView that reports its scroll bounds: UpdateBounds stores the top-left corner in the
 * bindable Position and hands the whole rectangle to its own Scrolled event. Pages, StartingPage,
 * AnimateScroll and DisableTemporaryScroll are only stored here.
 */
using System;
using Xamarin.Forms;

namespace PritaRo
{
    public class CustomScrollView : ScrollView
    {
        /// <summary>
        /// Hides ScrollView.Scrolled, so handlers added through a CustomScrollView reference get
        /// this event, with the bounds.
        /// </summary>
        public new event Action<ScrollView, Rectangle> Scrolled;

        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Point), typeof(CustomScrollView), default(Point));

        public Point Position
        {
            get => (Point)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public static readonly BindableProperty PagesProperty = BindableProperty.Create(nameof(Pages), typeof(int), typeof(CustomScrollView), 0);

        public int Pages
        {
            get => (int)GetValue(PagesProperty);
            set => SetValue(PagesProperty, value);
        }

        public static readonly BindableProperty StartingPageProperty = BindableProperty.Create(nameof(StartingPage), typeof(int), typeof(CustomScrollView), 0);

        public int StartingPage
        {
            get => (int)GetValue(StartingPageProperty);
            set => SetValue(StartingPageProperty, value);
        }

        public bool AnimateScroll { get; set; }

        public bool DisableTemporaryScroll { get; set; }

        string singleImage;

        public string SingleImage
        {
            get => singleImage;
            // Setting it replaces the whole Content with a new Image.
            set { singleImage = value; Content = new Image { Source = value }; }
        }

        // CustomScrollViewRenderer calls this on every scroll.
        public void UpdateBounds(Rectangle bounds)
        {
            // Position changes before the event fires, so handlers already read the new location.
            Position = bounds.Location;
            Scrolled?.Invoke(this, bounds);
        }
    }
}

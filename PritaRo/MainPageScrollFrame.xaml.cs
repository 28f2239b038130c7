/*
 * Builds a tile from an image and a label defined in XAML, remembering the image path so the
 * picture can be dropped and reloaded later through EnableImageSource.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class MainPageScrollFrame : ContentView
    {
        string imageSourcePath = "";

        public void EnableImageSource(bool enable)
        {
            // Loads only when no source is set and clears only when one is, so repeated calls
            // change nothing; after a null constructor path, enabling loads from an empty path.
            if (enable == true)
            {
                if (FrameImage.Source == null)
                {
                    FrameImage.Source = ImageSource.FromFile(imageSourcePath);
                }
            }
            else
            {
                if (FrameImage.Source != null)
                {
                    FrameImage.Source = null;
                }
            }
        }

        public Image GetImage()
        {
            return FrameImage;
        }

        public Label GetLabel()
        {
            return FrameLabel;
        }

        public MainPageScrollFrame(string imgSourcePath, TapGestureRecognizer imageTapHandler, string labelText, bool useSourcePath=true)
        {
            InitializeComponent();
            if (imgSourcePath != null)
            {
                imageSourcePath = imgSourcePath;
                // Passing useSourcePath false keeps the path but defers loading until
                // EnableImageSource(true).
                if (useSourcePath == true)
                {
                    FrameImage.Source = ImageSource.FromFile(imageSourcePath);
                }
                else
                {
                    FrameImage.Source = null;
                }
            }
            FrameLabel.Text = labelText;
            FrameLabel.TextColor = Color.White;

            var device = DependencyService.Get<IDeviceInfoService>();
            // Tablets get double the font size set in XAML.
            if(device.IsTablet())
            {
                FrameLabel.FontSize = FrameLabel.FontSize * 2;
            }
        }
    }
}

/*
 * Builds a content view from its XAML and loads the download icon from the path ImagesUtility
 * resolves; its size handler only clears a first-time flag once MainLabel exists.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo.FirmwareUpgrade
{
    public partial class FirmwareUpgradeListContentView : ContentView
	{
        bool firstTime = true;

        public FirmwareUpgradeListContentView()
		{
			InitializeComponent ();

            DownloadIcon.Source =
            Xamarin.Forms.ImageSource.FromFile(ImagesUtility.GetImageFullPath("firmware_download.png"));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (firstTime == true && MainLabel != null)
            {
                firstTime = false;
                return;
            }
        }
    }
}

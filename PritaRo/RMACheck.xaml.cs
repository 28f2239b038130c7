/*
 * Shows a troubleshooting camera-stream image in the web view, picking the source by device
 * family: inline HTML with a relative image path on Apple, an Android asset file URL on Android,
 * and nothing on other families.
 */
using Xamarin.Forms;

namespace PritaRo
{
	public partial class RMACheck : CustomAllOrientationsContentPage
	{
		public RMACheck ()
		{
            InitializeComponent();

            if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
            {
                string html = "<body><img src=\"Images/troubleshooting/camerastream.jpg\"/></body>";
                webview.Source = new HtmlWebViewSource { Html = html };
                return;
            }

            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                webview.Source = "file:///android_asset/troubleshooting/camerastream.jpg";
            }
		}
    }
}

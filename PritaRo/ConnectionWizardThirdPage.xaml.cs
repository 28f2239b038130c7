/*
 * Third wizard page that walks the user through finishing a network connection in the device
 * Settings app. The constructor wires the settings button and swaps in Android wording.
 * CheckSerial loads a static address onto the clipboard, and SetConnection rewrites the network
 * name in ConnectionLabel from a serial. OnAppearing and BeforeAppearing share firstTimeAppearing,
 * so only whichever runs first adjusts the fonts.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo {
	public partial class ConnectionWizardThirdPage : CustomWizardPage, IWizardPage {
		/// <summary>
		/// Position where "MN00" was first found; it is kept so later calls can overwrite the same
		/// four characters after "MN00" itself is gone.
		/// </summary>
		int posMN = -1;
		/// <summary>
		/// Font changes multiply the current size, so this flag keeps them to one pass: 20 becomes
		/// 14 rather than 9.8.
		/// </summary>
		bool firstTimeAppearing = true;
		public ConnectionWizardThirdPage(ConnectionWizardMainPage mainPage)
			: base(mainPage) {
			InitializeComponent();

			GoToSettingsButton.Clicked += (sender, e) => {
				DependencyService.Get<IAppleService>().OpenSettings();
			};

			//Set specific Android instructions
			if (DeviceUtility.DeviceFamily == DeviceFamily.Android) {
				Label2.Text = "Use the button below to return to the Android Settings page and complete the connection.";
				// The Android text must still contain "MN00", because SetConnection looks for it.
				ConnectionLabel.Text = "Select the MN00 network connection.";
				Label3.Text = "Find the option to manually configure the IP.";
				Label4.Text = "Paste the IP address (already in the clipboard) or manually add the static address 172.20.20.21";
				Label5.Text = "Manually add the static gateway 172.20.20.20";
				Label6.Text = "Exit Settings and return to GURU.";
			}
		}

		public override async Task CheckSerial() {
			// This is the address that the Android Label4 text tells the user to paste; the serial
			// is not read here.
			DependencyService.Get<IAppleService>().SetClipboard("172.20.20.21");
		}

		public override void SetConnection(string serial) {

			// The first call finds "MN00". Later calls find nothing and fall back on the saved
			// posMN.
			int pos = ConnectionLabel.Text.IndexOf("MN00");
			if (pos != -1) {
				posMN = pos;
			}

			string str = ConnectionLabel.Text.Substring(posMN, 4);

			// Example: serial "A1234" turns "MN00" into "MN34", and a later serial "B5678" turns
			// "MN34" into "MN56". Replace rewrites every match in the label.
			ConnectionLabel.Text = ConnectionLabel.Text.Replace(str, "MN" + serial.Substring(serial.Length - 2));
		}

		protected override void OnAppearing() {
			base.OnAppearing();

			if (firstTimeAppearing) {
				if (DeviceUtility.DeviceFamily == DeviceFamily.Apple) {

					Label2.FontSize = Label2.FontSize * 0.7;
					Label3.FontSize = Label3.FontSize * 0.7;
					Label4.FontSize = Label4.FontSize * 0.7;
					Label5.FontSize = Label5.FontSize * 0.7;
					Label6.FontSize = Label6.FontSize * 0.7;
					ConnectionLabel.FontSize = ConnectionLabel.FontSize * 0.7;
					GoToSettingsButton.FontSize = GoToSettingsButton.FontSize * 0.8;
				}
				// Android phones get 5% smaller text, and every Android device gets black, fully
				// opaque labels and hidden popup images.
				if (DeviceUtility.DeviceFamily == DeviceFamily.Android) {
					if (!DependencyService.Get<IDeviceInfoService>().IsTablet()) {
						Label2.FontSize = Label2.FontSize * 0.95;
						Label3.FontSize = Label3.FontSize * 0.95;
						Label4.FontSize = Label4.FontSize * 0.95;
						Label5.FontSize = Label5.FontSize * 0.95;
						Label6.FontSize = Label6.FontSize * 0.95;
						ConnectionLabel.FontSize = ConnectionLabel.FontSize * 0.95;
					}
					ConnectionLabel.TextColor = Color.Black;
					ConnectionLabel.Opacity = 1;
					ConnectionLabel_1.TextColor = Color.Black;
					ConnectionLabel_1.Opacity = 1;
					Label2.TextColor = Color.Black;
					Label2.Opacity = 1;
					Label3.TextColor = Color.Black;
					Label3.Opacity = 1;
					Label3_1.TextColor = Color.Black;
					Label3_1.Opacity = 1;
					Label4.TextColor = Color.Black;
					Label4.Opacity = 1;
					Label4_1.TextColor = Color.Black;
					Label4_1.Opacity = 1;
					Label5.TextColor = Color.Black;
					Label5.Opacity = 1;
					Label5_1.TextColor = Color.Black;
					Label5_1.Opacity = 1;
					Label6.TextColor = Color.Black;
					Label6.Opacity = 1;
					Label6_1.TextColor = Color.Black;
					Label6_1.Opacity = 1;

					GoToSettingsButton.FontSize = GoToSettingsButton.FontSize * 0.9;

					popup_image1.IsVisible = false;
					popup_image2.IsVisible = false;
					popup_image3.IsVisible = false;
					popup_image4.IsVisible = false;
				}
			}

			firstTimeAppearing = false;
		}

		public void BeforeAppearing() {

			// Applies the Apple-sized reductions without checking the platform, and blocks
			// OnAppearing from scaling again.
			if (firstTimeAppearing) {

				Label2.FontSize = Label2.FontSize * 0.7;
				Label3.FontSize = Label3.FontSize * 0.7;
				Label4.FontSize = Label4.FontSize * 0.7;
				Label5.FontSize = Label5.FontSize * 0.7;
				Label6.FontSize = Label6.FontSize * 0.7;
				ConnectionLabel.FontSize = ConnectionLabel.FontSize * 0.7;
				GoToSettingsButton.FontSize = GoToSettingsButton.FontSize * 0.8;
			}
			firstTimeAppearing = false;
		}
	}
}

/*
 * Collects a fault description, service level and customer reference, plus a device generation and
 * software version when parameters[6] contains "4000". It then pushes RMAExpressShippingPage with
 * those five values followed by the incoming parameters. The constructor stores the parameters and
 * decides the 4000 case. OnAppearing sizes controls and hides the 4000-only fields, and only on
 * the first appearance sets defaults and attaches the Next click handler. OnNextButtonClicked
 * repeats that handler's validation and array building.
 */
using System;
using System.Linq;

using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace PritaRo
{
	public partial class RMAExpressDescriptionPage : CustomContentPage
	{
        /// <summary>
        /// Set only in the constructor; decides both which pickers stay visible and whether their
        /// selections are sent or replaced by empty strings.
        /// </summary>
        bool is4000;
        /// <summary>
        /// OnAppearing runs each time the page is shown, so this flag keeps the setup and handler
        /// attachment to one run; otherwise each return would add another handler and one tap would
        /// push several pages.
        /// </summary>
        bool firstTimeAppearing = true;
        string[] parameters;

		public RMAExpressDescriptionPage (string forDescription, string[] parameters)
		{
            InitializeComponent();
            this.parameters = parameters;

            WarrantyCheckPage.doNotOpenDescriptionPage = true;


            // parameters must hold at least seven elements with a non-null seventh, or this check
            // throws.
            if (parameters[6].Contains("4000"))
            {
                is4000 = true;
            }

            ProductDescriptionEditor.Text = forDescription;
            // Starting at index 0 means Items[SelectedIndex] in the click handler never reads with
            // -1, the unselected value.
            RMAServiceLevelPicker.SelectedIndex = 0;
            RMAServiceLevelPicker.Title = "RMA Service Level";
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Uses the entry's laid-out height, which is why it runs here and not in the
            // constructor; for example, a 40-unit entry gives a 160-unit editor.
            TroubleshootinDescriptionEditor.HeightRequest = CustomerReferenceNumberEntry.Height * 4;

            MainScrollView.VerticalIndicator = ScrollBarVisibility.Always;

            if (!is4000)
            {
                DeviceGenerationLabel.IsVisible = false;
                DeviceGenerationPicker.IsVisible = false;
                SoftwareVersionLabel.IsVisible = false;
                SoftwareVersionPicker.IsVisible = false;
            }

            if (firstTimeAppearing)
            {
                if(DependencyService.Get<IDeviceInfoService>().IsIphoneX())
                {
                    BottomLayoutParent.Padding = new Thickness(0, 0, 0, 20);
                }
                DeviceGenerationPicker.SelectedIndex = 0;
                RMAServiceLevelPicker.SelectedIndex = 0;
                SoftwareVersionPicker.SelectedIndex = 0;

                if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                {
                    BottomLayoutParent.BackgroundColor = Color.Black;
                }

                var buttonWidth = NextButton.Width;
                // Widens the button by 40%, for example from 100 to 140. It sits inside the
                // first-appearance block so the growth is not compounded on later appearances.
                NextButton.WidthRequest = buttonWidth * 1.4;

                if (!(DeviceUtility.DeviceFamily == DeviceFamily.Apple))
                {
                    NextButton.HeightRequest = CustomerReferenceNumberEntry.Height;
                }

                NextButton.Clicked += async (sender, e) =>
                {
                    if (string.IsNullOrWhiteSpace(TroubleshootinDescriptionEditor.Text))
                    {
                        await DisplayAlert("Error", "Please type a valid Fault/Troubleshooting Description", "OK");
                    }
                    else
                    {
                        var troubleShootingDesc = TroubleshootinDescriptionEditor.Text;
                        var RMAServiceLevelString = RMAServiceLevelPicker.Items[RMAServiceLevelPicker.SelectedIndex];
                        var customerReferenceNum = CustomerReferenceNumberEntry.Text;
                        // Non-4000 products send empty strings in these two slots, which keeps
                        // this page's part of the array at five entries.
                        var deviceGeneration = is4000 ? DeviceGenerationPicker.Items[DeviceGenerationPicker.SelectedIndex] : "";
                        var softwareVersion = is4000 ? SoftwareVersionPicker.Items[SoftwareVersionPicker.SelectedIndex] : "";

                        string[] parametersForShippingPage =
                        {
                            troubleShootingDesc,
                            RMAServiceLevelString,
                            customerReferenceNum,
                            deviceGeneration,
                            softwareVersion
                        };

                        // Copy both parameter array to make 
                        // one array that is larger;
                        parametersForShippingPage = parametersForShippingPage.Concat(parameters).ToArray();

                        // Runs after validation and array building; when it returns true, no page
                        // is pushed.
                        if (CheckIfAlreadyTapped())
                        {
                            return;
                        }

                        await Navigation.PushAsync(new RMAExpressShippingPage(parametersForShippingPage));
                    }
                };
            }
            firstTimeAppearing = false;

        }

        /// <summary>
        /// An empty or whitespace-only description shows an alert and stops. Otherwise the same
        /// five values plus the incoming parameters go to RMAExpressShippingPage.
        /// </summary>
        private async void OnNextButtonClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(TroubleshootinDescriptionEditor.Text))
            {
                await DisplayAlert("Error", "Please type a valid Fault/Troubleshooting Description", "OK");
            }
            else
            {
                var troubleShootingDesc = TroubleshootinDescriptionEditor.Text;
                var RMAServiceLevelString = RMAServiceLevelPicker.Items[RMAServiceLevelPicker.SelectedIndex];
                var customerReferenceNum = CustomerReferenceNumberEntry.Text;
                var deviceGeneration = is4000 ? DeviceGenerationPicker.Items[DeviceGenerationPicker.SelectedIndex] : "";
                var softwareVersion = is4000 ? SoftwareVersionPicker.Items[SoftwareVersionPicker.SelectedIndex] : "";

                string[] parametersForShippingPage =
                {
                            troubleShootingDesc,
                            RMAServiceLevelString,
                            customerReferenceNum,
                            deviceGeneration,
                            softwareVersion
                        };

                // Copy both parameter array to make 
                // one array that is larger;
                parametersForShippingPage = parametersForShippingPage.Concat(parameters).ToArray();


                if (CheckIfAlreadyTapped())
                {
                    return;
                }

                await Navigation.PushAsync(new RMAExpressShippingPage(parametersForShippingPage));
            }
        }
    }
}

/*
 * Shows the troubleshooting groups for one product model and opens the detail and filter pages
 * from them. The parameterless constructor turns the selected product family into a model string
 * and a provisioning flag, and both constructors then call InitPage. InitPage looks up the model's
 * product in App.troubleshootingHandler, hides the filter buttons that don't apply, and wires the
 * list and button handlers. It also clears and fills the static issue fields on WarrantyCheckPage.
 * OnAppearing leaves the page with an alert when no model was resolved, and on the first showing
 * it widens the filter buttons.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class MainTroubleshootingPage : CustomContentPage
    {
        public static CustomContentPage currentPage;

        /// <summary>
        /// Read inside the handlers when they run, not when InitPage runs, so setting it after
        /// construction still reaches the pushed pages.
        /// </summary>
        public bool fromRMA;
		/// <summary>
		/// Empty means there is no troubleshooting for this page, and OnAppearing checks for that.
		/// </summary>
		string product_model = "";
		/// <summary>
		/// Keeps the button widening to a single pass; repeating it would multiply WidthRequest by
		/// 1.2 on every appearance.
		/// </summary>
		bool firstTimeAppearing = true;

		/// <summary>
		/// Casts sender to CustomBoxView, so any other sender throws. It returns early when
		/// CheckIfAlreadyTapped reports true.
		/// </summary>
		public async void ExecuteTap(System.Object sender, System.EventArgs args)
		{
			if (CheckIfAlreadyTapped())
				return;


			CustomBoxView boxView = (CustomBoxView)sender;

			await Navigation.PushAsync(new TroubleshootingSubStepsPage(boxView.AssociatedGroup));
		}

		/// <summary>
		/// Prefixes are tested in order, so the three longer prefixes that share the start of the
		/// generic one match before the branch that builds the model string from
		/// App.SelectedProductType.model. For example, model "Z" gives "Z Series". A family with no
		/// branch, or with an empty branch, leaves product_model empty.
		/// </summary>
		public MainTroubleshootingPage()
        {
            string product_model = "";
            string hasProvisioning = "no";

            if (App.SelectedProductType.family != "")
            {
                if (App.SelectedProductType.family.StartsWith("8000"))
                {
                    product_model = "8000 Series";
                    hasProvisioning = "yes";
                }
                else if (App.SelectedProductType.family.StartsWith("4000"))
                {
                    product_model = "4000 Series";
                    hasProvisioning = "no";
                }
                else if (App.SelectedProductType.family.StartsWith("6000"))
                {
                }
                else if (App.SelectedProductType.family.StartsWith("9000"))
                {
                    product_model = "9000 Series";
                    hasProvisioning = "yes";
                }
                else if (App.SelectedProductType.family.StartsWith("X-Series"))
                {
                    product_model = "X-Series";
                    hasProvisioning = "yes";
                }
                else if (App.SelectedProductType.family.StartsWith("EL Series"))
                {
                    product_model = "EL Series";
                    hasProvisioning = "yes";
                }
                else if (App.SelectedProductType.family.StartsWith("All IP Cameras"))
                {
                    product_model = "All IP Cameras";
                    hasProvisioning = "no";
                }
                else if (App.SelectedProductType.family.StartsWith("Command"))
                {
                    product_model = "Command";
                    hasProvisioning = "no";
                }
                else if (App.SelectedProductType.family.StartsWith("RideSafe MT"))
                {
                    product_model = "RideSafe MT Series";
                    hasProvisioning = "yes";
                }
                else if (App.SelectedProductType.family.StartsWith("RideSafe XT"))
                {
                    product_model = "RideSafe XT Series";
                    hasProvisioning = "yes";
                }
                else if (App.SelectedProductType.family.StartsWith("RideSafe GT"))
                {
                    product_model = "RideSafe GT Series";
                    hasProvisioning = "yes";
                }
                else if (App.SelectedProductType.family.StartsWith("RideSafe"))
                {
                    product_model = App.SelectedProductType.model + " Series";
                    hasProvisioning = "yes";
                }
                else if (App.SelectedProductType.family.StartsWith("SearchLight"))
                {
                }
                else if (App.SelectedProductType.family.StartsWith("Visual Intelligence"))
                {
                }

            }

            InitPage(product_model, hasProvisioning);

        }

        /// <summary>
        /// Used when the caller already knows the model; "yes" is the only provisioning value that
        /// keeps the symptom filter.
        /// </summary>
        public MainTroubleshootingPage(string product_model, string hasProvisioning)
        {
            InitPage(product_model, hasProvisioning);
        }

        private void InitPage(string product_model, string hasProvisioning)
        {
            // Must run before any named control such as LedFilterButton is touched.
            InitializeComponent();

            // Cleared so an issue chosen on an earlier visit is not carried over; a list tap sets
            // these again.
            WarrantyCheckPage.issueFromTroubleshooting = "";
            WarrantyCheckPage.issueCodeFromTroubleshooting = "";

            bool trueDigitalProduct = true; // Necessary because not all the info for all products for consolidated page are provided (yet).

            this.product_model = product_model;

            // Leaves the list and buttons unwired, and OnAppearing then shows the alert and pops.
            if (product_model == "")
                return;


            // Takes the first product whose product_type equals the model, or null when none does.
            MainXMLHandler.Product prod = App.troubleshootingHandler.products.Where(p => p.product_type == product_model).FirstOrDefault();

            if (prod == null || prod.leds.Length == 0 || !trueDigitalProduct)
            {
                LedFilterButton.IsVisible = false;
            }

            if (hasProvisioning != "yes")
            {
                SymptomFilterButton.IsVisible = false;
            }

            // The whole bottom bar is hidden when neither filter button is shown.
            if (LedFilterButton.IsVisible == false && SymptomFilterButton.IsVisible == false)
            {
                BottomLayout.IsVisible = false;
            }

            SymptomFilterButton.Clicked += async (sender, e) =>
            {
                if (CheckIfAlreadyTapped())
                    return;
                await Navigation.PushAsync(new AgentAlertsFilterPage(product_model, fromRMA.ToString()));
            };


            if (prod != null)
            {

                // Marks every group as neither first nor last and then clears the flags on the
                // ends. With three groups the pairs are (0,1), (1,1), (1,0); a single group gets
                // (0,0).
                foreach (MainXMLHandler.Group g in prod.groups)
                {
                    g.notFirst = 1;
                    g.notLast = 1;
                }

                // First() and Last() throw on an empty sequence, so this guard is required.
                if (prod.groups.Length > 0)
                {
                    prod.groups.First().notFirst = 0;
                    prod.groups.Last().notLast = 0;
                }
                TSListView.ItemsSource = prod.groups;

                TSListView.HasUnevenRows = true;

                // The issue title and code are stored before the double-tap check, so a tap that
                // is suppressed still updates them.
                TSListView.ItemTapped += async (sender, e) =>
                {
                    ((ListView)sender).SelectedItem = null;

                    WarrantyCheckPage.issueFromTroubleshooting = ((MainXMLHandler.Group)e.Item).title;
                    WarrantyCheckPage.issueCodeFromTroubleshooting = ((MainXMLHandler.Group)e.Item).operation_code;

                    if (CheckIfAlreadyTapped())
                        return;

                    await Navigation.PushAsync(new TroubleshootingStepsPage(product_model, (MainXMLHandler.Group)e.Item, fromRMA) { steps_main_product_group = product_model });
                };

                LedFilterButton.Clicked += async (sender, e) =>
                {
                    // One model has its own LED page; for the rest the choice depends on the app's
                    // selected family, not on product_model, which matters when the second
                    // constructor was used.
                    if (product_model == "4000 Series")
                    {
                        if (CheckIfAlreadyTapped())
                            return;
                        
                        await Navigation.PushAsync(new Leds4000FilterPage(product_model, fromRMA) { main_product_group = product_model });

                    }
                    else
                    {
                        if (CheckIfAlreadyTapped())
                            return;

                        bool trueDigitalUPT = false;

                        if (App.SelectedProductType.family.ToLower().Contains("el series"))
                        {
                            await Navigation.PushAsync(new ELRecorderLedsFilterPage(App.SelectedProductType.family, false) { main_product_group = App.SelectedProductType.family });
                        }
                        else
                        {
                            // The flag is true when the model contains "x-series" and the family
                            // does not contain "x-series ipx", both compared in lower case.
                            if (product_model.ToLower().Contains("x-series") && !App.SelectedProductType.family.ToLower().Contains("x-series ipx"))
                            {
                                trueDigitalUPT = true;
                            }

                            await Navigation.PushAsync(new FourLedsFilterPage(product_model, fromRMA, trueDigitalUPT) { main_product_group = product_model });
                        }

                    }
                };

            }

            if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
            {
                this.BottomLayoutParent.BackgroundColor = Color.Black;

            }
            
       }

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// The alert text depends on whether any family was selected; after either alert the
			// page is popped.
			if (product_model == "")
			{
				if (App.SelectedProductType.family == "")
					await DisplayAlert("Troubleshooting Warning", "To access Troubleshooting you need to select a product type from the main home page.", "OK");
                else
                    await DisplayAlert("Troubleshooting Warning", "Troubleshooting feature is not available for the selected product type.", "OK");

                await Navigation.PopAsync();
				return;
			}

			// When the symptom button shows, both buttons get one shared width: the smaller of the
			// two widths, or the larger on Apple, times 1.2. For example, widths of 100 and 120
			// give 120, or 144 on Apple.
			if (firstTimeAppearing)
			{
				if (this.SymptomFilterButton.IsVisible)
				{
					double width = Math.Min(this.SymptomFilterButton.Width, this.LedFilterButton.Width);
					if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
					{
						width = Math.Max(this.SymptomFilterButton.Width, this.LedFilterButton.Width);
					}
					width *= 1.2;
						
					if (this.LedFilterButton.IsVisible)
						this.LedFilterButton.WidthRequest = width;

					this.SymptomFilterButton.WidthRequest = width;

				}
				else if (this.LedFilterButton.IsVisible)
				{
					// With only the LED button shown, it gets its own width times 1.2.
					double width = this.LedFilterButton.Width;
					width *= 1.2;
					this.LedFilterButton.WidthRequest = width;
				}

				// Adds 20 units of bottom padding when the device service reports an iPhone X.
				if (DependencyService.Get<IDeviceInfoService>().IsIphoneX())
				{
					this.BottomLayoutParent.Padding = new Thickness(0, 0, 0, 20);
				}

			}
			// This is not reached when product_model is empty, because that branch returns first.
			firstTimeAppearing = false;

		}


	}
}

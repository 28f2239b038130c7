/*
 * Lists the steps of one troubleshooting group and routes each tap either to a picture page or to
 * a sub-steps page. The constructor marks the first and last steps, decides which of the Knowledge
 * Base and Express RMA buttons show, and wires their handlers. On first appearance, OnAppearing
 * widens those buttons from their current Width values. On MacPC, the Knowledge Base handler may
 * push a login page and set needToLaunchKnowledgeBase, which the next OnAppearing consumes to open
 * the knowledge base. In RMA mode the Express button reads "Continue with RMA" and leads back
 * through GoToRootPage instead of to the warranty check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace PritaRo
{
    public partial class TroubleshootingStepsPage : CustomContentPage
    {
       
    public static double screenWidth;
        /// <summary>
        /// Joined to the group keywords with "*" to build the knowledge base search argument, and
        /// also passed to WarrantyCheckPage.
        /// </summary>
        public string steps_main_product_group="";
        /// <summary>
        /// Keeps the button sizing to one pass; otherwise each return to this page would widen the
        /// buttons by another 20%.
        /// </summary>
        bool firstTimeAppearing = true;
        /// <summary>
        /// Set only when the user agrees to log in from the Knowledge Base button.
        /// </summary>
        bool needToLaunchKnowledgeBase = false;

        MainXMLHandler.Group stepsGroup;

        protected async override void OnAppearing()
        {

            base.OnAppearing();

            if (firstTimeAppearing)
            {

                if (DeviceUtility.DeviceFamily == DeviceFamily.MacPC)
                {
                    LayoutKnowledgeBase.BackgroundColor = Color.Black;
                    // On MacPC the label gets a space after the slash. Texts without "Express",
                    // such as "Continue with RMA", and the exact text "Express Ticket" are left
                    // unchanged.
                    if (ExpressRMA.Text.Contains("Express") && ExpressRMA.Text != "Express Ticket")
                        ExpressRMA.Text = "Express RMA/ Ticket";
                }
                else
                {
                    if (ExpressRMA.Text.Contains("Express") && ExpressRMA.Text != "Express Ticket")
                        ExpressRMA.Text = "Express RMA/Ticket";
                }

                if (ExpressRMA.IsVisible)
                {
                    if (!ExpressRMA.Text.StartsWith("Continue"))
                    {
                        double width = 0;
                        if (KnowledgeBase.IsVisible)
                        {
                            // Both buttons get the same width. For example, ExpressRMA at 200 and
                            // KnowledgeBase at 160 give min 160 * 1.2 / 2 = 96, then 96 * 1.2 =
                            // 115.2.
                            width = Math.Min(ExpressRMA.Width, KnowledgeBase.Width) * 1.2 / 2;
                            width *= 1.2; // Add 20%
                            KnowledgeBase.WidthRequest = width;
                        }
                        else
                        {
                            // With ExpressRMA alone, a width of 150 becomes 180.
                            width = ExpressRMA.Width;
                            width *= 1.2; // Add 20%
                        }

                        ExpressRMA.WidthRequest = width;
                    }
                    else
                    {
                        if (!KnowledgeBase.IsVisible)
                        {
                            double width = ExpressRMA.Width;
                            ExpressRMA.WidthRequest = width * 1.2; // Add 20%
                        }
                        else
                        {
                            // In Continue mode, the shared width comes from KnowledgeBase alone:
                            // 200 gives 120 for each button, whatever ExpressRMA's own width is.
                            double width = KnowledgeBase.Width * 1.2 / 2;
                            KnowledgeBase.WidthRequest = width;
                            ExpressRMA.WidthRequest = width;
                        }
                    }
                }
                else
                {
                    if (KnowledgeBase.IsVisible)
                    {
                        double width = KnowledgeBase.Width;
                        width *= 1.2; // Add 20%
                        KnowledgeBase.WidthRequest = width;
                    }

                }

                // Adds 20 units of bottom padding to the button bar when IsIphoneX reports true.
                if (DependencyService.Get<IDeviceInfoService>().IsIphoneX())
                    LayoutKnowledgeBase.Padding = new Thickness(0, 0, 0, 20);

                firstTimeAppearing = false;
            }

            if (needToLaunchKnowledgeBase)
            {
                // Cleared before the push, so later appearances don't reopen the knowledge base.
                needToLaunchKnowledgeBase = false;
                // For example, a product group "X" with keywords "k" sends the search argument
                // "X*k".
                await Navigation.PushAsync(new PortalKnowledgeBasePage("Knowledge Base", "https://partners.portal.example/support/knowledge-base/", "true", steps_main_product_group + "*" + stepsGroup.keywords));
            }



        }

        protected override void OnDisappearing()
        {

            base.OnDisappearing();

        }

        /// <summary>
        /// Takes out every MainTroubleshootingPage and filter page other than this one, then pops
        /// this page. The back page is whatever remains below this page.
        /// </summary>
        private void GoToRootPage()
        {
            

            // Matches are collected first and removed afterwards, so the navigation stack isn't
            // changed while it is being iterated.
            List<Page> toBeRemovedPages = new List<Page>();
            foreach (Page p in Navigation.NavigationStack)
            {
                if (p != this)
                {
                    if (p is MainTroubleshootingPage || p is Leds4000FilterPage || p is FourLedsFilterPage || p is AgentAlertsFilterPage)
                    {
                        toBeRemovedPages.Add(p);
                    }
                }
            }

            foreach (Page p in toBeRemovedPages)
            {
                Navigation.RemovePage(p);
            }

            // The tap check runs after the removal, so a repeated tap still strips the matching
            // pages but skips the pop.
            if (CheckIfAlreadyTapped())
                return;


            Navigation.PopAsync();

        }


        public TroubleshootingStepsPage(string product_group, MainXMLHandler.Group stepsGroup, bool fromRMA=false)
        {
            InitializeComponent();

            this.stepsGroup = stepsGroup;

            if (DeviceUtility.DeviceFamily == DeviceFamily.MacPC)
            {
                base.Title = stepsGroup.title;
            }
            else
            {
                // For example, a 50-character title shows its first 40 characters plus "...". The
                // title appears as a secondary toolbar item with an empty action.
                string title = stepsGroup.title.Substring(0, Math.Min(40, stepsGroup.title.Length));
                if (title.Length < stepsGroup.title.Length)
                    title += "...";

                ToolbarItems.Add(new ToolbarItem(title, "", () => { }, ToolbarItemOrder.Secondary, 1) { });
            }

            // Empty keywords hide only the Knowledge Base button. A product group containing
            // "command", in any letter case, hides the whole button layout.
            if (stepsGroup.keywords == "")
                KnowledgeBase.IsVisible = false;

            if (product_group.ToLower().Contains("command"))
                LayoutKnowledgeBase.IsVisible = false;
            
			// The "Continue" text sends the Clicked handler to GoToRootPage and stops OnAppearing
			// from rewriting the label.
			if (fromRMA)
			{
				ExpressRMA.IsVisible = true;
                ExpressRMA.IsEnabled = true;
				ExpressRMA.Text = "Continue with RMA";
			}

			// All steps are marked as neither first nor last, then the ends are reset. A single
			// step gets 0 for both flags. The Length check keeps First() and Last() from throwing
			// on an empty array.
			foreach (MainXMLHandler.Step s in stepsGroup.steps)
			{
				s.notFirst = 1;
				s.notLast = 1;
			}
			if (stepsGroup.steps.Length > 0)
			{
				stepsGroup.steps.First().notFirst = 0;
				stepsGroup.steps.Last().notLast = 0;
			}

            TSStepsListView.ItemsSource = stepsGroup.steps;

            TSStepsListView.HasUnevenRows = true;
            // The selection is cleared so the same row can be tapped again.
            TSStepsListView.ItemTapped += async (sender, e) =>
            {

                (sender as ListView).SelectedItem = null;

                MainXMLHandler.Step s = (MainXMLHandler.Step)e.Item;


                // A picture wins over sub-steps. A step with neither does nothing when tapped.
                if (s.img != "")
                {
                    if (CheckIfAlreadyTapped())
                        return;

                    await this.Navigation.PushAsync(new GenericWebPage("Picture_" + s.title, "img:" + s.img) { disablePrev = true });
                }
                else if (s.sub_steps != null && s.sub_steps.Length > 0)
                {
                    if (CheckIfAlreadyTapped())
                        return;

                    bool fromTroubleshootingLED = false;
                    // A "command" product group opens the sub-steps page in LED troubleshooting
                    // mode.
                    if (product_group.ToLower().Contains("command"))
                        fromTroubleshootingLED = true;

                    await this.Navigation.PushAsync(new TroubleshootingSubStepsPage(s, fromRMA, fromTroubleshootingLED));
                }

            };



            ExpressRMA.Clicked += async delegate
            {

                // The label text alone decides between returning to the root and starting a
                // warranty check.
                if (ExpressRMA.Text.StartsWith("Continue"))
                {
                    GoToRootPage();
                }
                else
                {
                    if (CheckIfAlreadyTapped())
                        return;

                    await this.Navigation.PushAsync(new WarrantyCheckPage(steps_main_product_group) { fromTroubleshooting = true });
                }
            };

            KnowledgeBase.Clicked += async delegate
            {
                if (CheckIfAlreadyTapped())
                    return;

                if (DeviceUtility.DeviceFamily == DeviceFamily.MacPC)
                {

                    string loginEmail = "", loginPassword = "", loginCompany = "";

                    DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out loginEmail, out loginPassword, out loginCompany);
                    // Stored credentials that are all empty are treated as not logged in.
                    if (loginEmail == "" && loginPassword == "" && loginCompany == "")
                    {
                        if (await DisplayAlert("Login required", "To use this function it is necessary to login first. Do you want to login now?", "Yes", "No"))
                        {
                            needToLaunchKnowledgeBase = true;
                            await Navigation.PushAsync(new PartnersPortalLoginPage(""));
                        }
                        else
                        {
                            // Declining the login pops this steps page as well.
                            await Navigation.PopAsync();
                            return;
                        }

                    }
                    else
                        await Navigation.PushAsync(new PortalKnowledgeBasePage("Knowledge Base", "https://partners.portal.example/support/knowledge-base/", "true", steps_main_product_group + "*" + stepsGroup.keywords));
                }
                else
                    await Navigation.PushAsync(new PortalKnowledgeBasePage("Knowledge Base", "https://partners.portal.example/support/knowledge-base/", "true", steps_main_product_group + "*" + stepsGroup.keywords));

            };

            // The same black background is applied again on first appearance in OnAppearing.
            if (DeviceUtility.DeviceFamily == DeviceFamily.MacPC)
                LayoutKnowledgeBase.BackgroundColor = Color.Black;
            
        }
    }
}

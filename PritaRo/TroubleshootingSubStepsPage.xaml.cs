/*
 * Shows a troubleshooting step, or a group's description, as a list of sub steps with uneven row
 * heights. Both constructors build a fresh SubStep array, fill in text from embedded resource
 * files where a sub step is marked "textfile", and reset the first and last flags by position.
 * Tapping an image row opens it in a GenericWebPage. The step constructor also sets the title and
 * can show a panel whose button opens the warranty page. GoToRootPage removes troubleshooting
 * pages from the stack and then pops this page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TroubleshootingSubStepsPage : CustomContentPage
    {
        /// <summary>
        /// Lets OnAppearing apply the iPhone X padding on the first appearance only; later
        /// appearances just clear the flag.
        /// </summary>
        bool firstTimeAppearing = true;
        private bool showTicket = false;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Adds 20 units of bottom padding to the knowledge-base layout on iPhone X devices.
            if (firstTimeAppearing && DependencyService.Get<IDeviceInfoService>().IsIphoneX())
            {
                LayoutKnowledgeBase.Padding = new Thickness(0, 0, 0, 20);
            }
            firstTimeAppearing = false;
        }

        void GoToRootPage()
        {
            List<Page> listPage = new List<Page>();
            // Pages are collected first so the navigation stack is not changed while it is being
            // enumerated.
            foreach (Page pag in Navigation.NavigationStack)
            {
                if (pag != this)
                {
                    if (pag is MainTroubleshootingPage || pag is TroubleshootingStepsPage || pag is Leds4000FilterPage || pag is FourLedsFilterPage || pag is AgentAlertsFilterPage)
                    {
                        listPage.Add(pag);
                    }
                }
            }
            foreach (Page pag in listPage)
            {
                Navigation.RemovePage(pag);
            }

            // The listed pages are already removed before this check, so a repeated call still
            // drops them and only skips the pop.
            if (CheckIfAlreadyTapped())
                return;

            Navigation.PopAsync();
        }

        /// <summary>
        /// Reads a step text embedded as a manifest resource, so fileName must match the resource
        /// name without the ".txt" suffix, e.g. "Reset" reads
        /// "PritaRo.DataFiles.Troubleshooting.TextFiles.Reset.txt".
        /// </summary>
        public string ReadStepFile(string fileName)
        {
            // The resource is looked up in the assembly that contains MainProductPage, so the text
            // files must be embedded there.
            Assembly assembly = typeof(MainProductPage).GetTypeInfo().Assembly;
            string fileContent = "";
            using (var stream = new System.IO.StreamReader(assembly.GetManifestResourceStream("PritaRo.DataFiles.Troubleshooting.TextFiles." + fileName + ".txt")))
            {
                fileContent = stream.ReadToEnd();
            }
            return fileContent;
        }

        public TroubleshootingSubStepsPage(MainXMLHandler.Step step, bool fromRMA = false, bool showTicket = false)
		{            
            firstTimeAppearing = true;
            InitializeComponent();
            this.showTicket = showTicket;
            // The ticket panel and the ExpressRMA handler are set up only when showTicket is true.
            if (showTicket)
            {
                LayoutKnowledgeBase.IsVisible = true;
                if (DeviceUtility.DeviceFamily == DeviceFamily.iPhone8PlusBelow)
                {
                    LayoutKnowledgeBase.BackgroundColor = Color.Black;
                }
                ExpressRMA.Clicked += async (sender, e) =>
                {
                    await Navigation.PushAsync(new WarrantyCheckPage("Command", "true")
                    {
                        fromTroubleshooting = true,
                    });
                };
            }

            // Small iPhones show the full title. Other devices show it as a secondary toolbar item
            // cut to 40 characters, so a 50-character title becomes its first 40 characters plus
            // "...".
            if (DeviceUtility.DeviceFamily == DeviceFamily.iPhone8PlusBelow)
            {
                this.Title = step.title;
            }
            else
            {
                string toolbarTitle = step.title.Substring(0, Math.Min(40, step.title.Length));
                if (toolbarTitle.Length < step.title.Length) { toolbarTitle += "..."; }
                // The toolbar item's action does nothing; it only displays the title.
                this.ToolbarItems.Add(new ToolbarItem(toolbarTitle, "", (() => { }), ToolbarItemOrder.Secondary, 1));
            }


            // Copies each sub step. A "textfile" type means content holds a resource name, and it
            // is replaced by that file's text.
            MainXMLHandler.SubStep[] subSteps = step.sub_steps.Select(
                s_step => new MainXMLHandler.SubStep()
                {
                    content = (s_step.step_type == "textfile") ? ReadStepFile(s_step.content) : s_step.content,
                    number = s_step.number,
                    notLast=s_step.notLast,
                    notFirst=s_step.notFirst,
                    isImage=s_step.isImage,
                    imageFile=s_step.imageFile,
                    column=s_step.column,
                    columnSpan=s_step.columnSpan
                }).ToArray<MainXMLHandler.SubStep>();

            // The first and last flags from the source are overwritten. All rows get 1, then the
            // first row gets notFirst 0 and the last gets notLast 0. A single row gets both 0.
            foreach (MainXMLHandler.SubStep subStep in subSteps)
            {
                subStep.notFirst = 1;
                subStep.notLast = 1;
            }

            // Guards First and Last, which would throw on an empty array.
            if (subSteps.Length > 0)
            {
                subSteps.First().notFirst = 0;
                subSteps.Last().notLast = 0;
            }

            TSSubStepsListView.ItemsSource = subSteps;
            TSSubStepsListView.HasUnevenRows = true;

            // Clearing SelectedItem lets the same row be tapped again. Rows that are not images do
            // nothing.
            TSSubStepsListView.ItemTapped += async (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null; 
                MainXMLHandler.SubStep item = (MainXMLHandler.SubStep)e.Item;
                if (item.isImage)
                {
                    // With an empty imageFile, the picture name comes from content. The page title
                    // always uses content.
                    if(item.imageFile=="")
                    {
                        if (CheckIfAlreadyTapped())
                            return; await Navigation.PushAsync(new GenericWebPage("Picture_" + item.content, "img:" + item.content){disablePrev=true});
                    }
                    else
                    {
                        if (CheckIfAlreadyTapped())
                            return;
                        await Navigation.PushAsync(new GenericWebPage("Picture_" + item.content, "img:" + item.imageFile){disablePrev=true});
                    }
                        
                }
            };
		}

        /// <summary>
        /// Builds the same list from a group's description steps with a blank number. Unlike the
        /// step constructor, it sets no title, ticket panel or firstTimeAppearing.
        /// </summary>
        public TroubleshootingSubStepsPage(MainXMLHandler.Group associated_group)
        {
            InitializeComponent();


            MainXMLHandler.SubStep[] subSteps = associated_group.description_steps.Select(
                s_step => new MainXMLHandler.SubStep()
                {
                    content = (s_step.step_type == "textfile") ? ReadStepFile(s_step.content) : s_step.content,
                    number = "",
                    notLast = s_step.notLast,
                    notFirst = s_step.notFirst,
                    isImage = s_step.isImage,
                    imageFile = s_step.imageFile,
                    column = s_step.column,
                    columnSpan = s_step.columnSpan
                }).ToArray<MainXMLHandler.SubStep>();

            // Same position-based flag reset as the step constructor.
            foreach (MainXMLHandler.SubStep subStep in subSteps)
            {
                subStep.notFirst = 1;
                subStep.notLast = 1;
            }

            if (subSteps.Length > 0)
            {
                subSteps.First().notFirst = 0;
                subSteps.Last().notLast = 0;
            }

            TSSubStepsListView.ItemsSource = subSteps;
            TSSubStepsListView.HasUnevenRows = true;

            TSSubStepsListView.ItemTapped += async (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
                MainXMLHandler.SubStep item = (MainXMLHandler.SubStep)e.Item;
                if (item.isImage)
                {
                    // Uses the same image choice as the step constructor: imageFile if it is set,
                    // otherwise content.
                    if (item.imageFile == "")
                    {
                        if (CheckIfAlreadyTapped())
                            return;
                        await Navigation.PushAsync(new GenericWebPage("Picture_" + item.content, "img:" + item.content) { disablePrev = true });
                    }
                    else
                    {
                        if (CheckIfAlreadyTapped())
                            return;
                        await Navigation.PushAsync(new GenericWebPage("Picture_" + item.content, "img:" + item.imageFile) { disablePrev = true });
                    }

                }
            };
        }
    }
}

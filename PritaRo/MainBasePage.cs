/*
 * Builds a menu page from an embedded text resource. Each line after the first becomes a
 * FunctionsList row, filtered against App.SelectedProductType and shown in a list view, with an
 * optional black footer of four shortcut icons and labels. Tapping a row either opens an LED
 * filter page chosen by product family or creates a page class by name through reflection. When a
 * login is needed, postActionName and postParamList hold the pending destination while the login
 * page is shown. OnAppearing then opens it if credentials now exist and clears it. listItemTapped
 * blocks repeated row taps until OnAppearing resets it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Xamarin.Forms;

namespace PritaRo
{
    public class MainBasePage : CustomContentPage
    {
        /// <summary>
        /// Set on the first accepted row selection and cleared only in OnAppearing. While it is
        /// true, every further selection is discarded, so one tap pushes at most one page.
        /// </summary>
        private bool listItemTapped = false;
        /// <summary>
        /// Holds the page type name to open after a successful login. An empty string means nothing
        /// is pending; OnAppearing checks it and resets it.
        /// </summary>
        private string postActionName = "";
        /// <summary>
        /// Holds the constructor arguments that go with postActionName. It is null whenever nothing
        /// is pending.
        /// </summary>
        private string[] postParamList;

        /// <summary>
        /// Filled from MainPageListTemplate in the constructor, and its ItemsSource is the parsed
        /// FunctionsList array. OnAppearing uses it, so it must exist before the page is shown.
        /// </summary>
        protected CustomListView ListViewMenu;
        /// <summary>
        /// True only when the constructor argument is exactly the lowercase string "true". It
        /// decides whether the main grid gets a sixth row and the footer.
        /// </summary>
        protected bool ShowInfoBar;
        protected Grid MainGrid;
        /// <summary>
        /// The resource name suffix passed to the constructor. Its prefix selects behaviour:
        /// "HomePage" skips filtering, "SystemPlanning" resizes rows, and "ProductTroubleshoot",
        /// "ProductInstall_Upgrade" and "Audit_Asset" require a selected product family in
        /// OnAppearing.
        /// </summary>
        protected string MainResourceFileName = "";

        #region GUI Elements

        /// <summary>
        /// One recognizer is shared by all eight footer views. RecognizerBottomInfoSelect_Tapped
        /// tells them apart by comparing the sender with the fields below.
        /// </summary>
        private TapGestureRecognizer recognizerBottomInfoSelect = new TapGestureRecognizer();
        private Image DocumentationButton;
        private Image KnowledgeBaseButton;
        private Image HowToButton;
        private Image TrainingButton;

        private Label DocumentationLabel;
        private Label KnowledgeBaseLabel;
        private Label HowToLabel;
        private Label TrainingLabel;

        #endregion

        /// <summary>
        /// Handles a tap on a menu row. It reads the row's ActionToPerform and Parameter and routes
        /// LED filter actions to a family-specific page. Every other action goes through an
        /// optional Android login check and then a page created by reflection from the action name.
        /// </summary>
        public async void ItemSelectedEvent(object sender, SelectedItemChangedEventArgs e)
        {
            #region Pevents double tap
            // A second selection that arrives while the first navigation is still running only
            // clears the highlight and is ignored.
            if (listItemTapped)
            {
                ((CustomListView)sender).SelectedItem = null;
                return;
            }

            #endregion

            // Clearing SelectedItem raises this handler again with a null item. That call does
            // nothing, because the flag was already set before the selection was cleared.
            if (e.SelectedItem != null)
            {
                listItemTapped = true;
                ((CustomListView)sender).SelectedItem = null;

                string actionName = ((FunctionsList)e.SelectedItem).ActionToPerform;
                // The Parameter string is split on '*' and literal "null" entries are dropped. For
                // example "Title*true*null" gives ["Title", "true"], and "null" alone gives an
                // empty array, which selects a parameterless constructor.
                string[] parametersList = ((FunctionsList)e.SelectedItem).Parameter.Split('*').Where(param => param != "null").ToArray();

                // Returns early when the inherited CheckIfAlreadyTapped reports true.
                // listItemTapped stays set in that case until OnAppearing runs.
                if (CheckIfAlreadyTapped())
                    return;

                // LED filter actions are only specialised when a family is selected; with an empty
                // family they fall through to the reflection path. A family containing "4000"
                // opens Leds4000FilterPage. Otherwise an "el series" family, compared in
                // lowercase, opens ELRecorderLedsFilterPage, and every other family opens
                // FourLedsFilterPage.
                if (actionName.Contains("LedFilterPage") && App.SelectedProductType.family != "")
                {
                    if (App.SelectedProductType.family.Contains("4000")) //Check if it is a 4xxx product
                        await Navigation.PushAsync(new Leds4000FilterPage(App.SelectedProductType.family, false) { main_product_group = App.SelectedProductType.family });
                    else 
                    {
                        // Passed to FourLedsFilterPage as its third argument.
                        bool pageLedCustomization = false;

                        //Get Led set - 6 or 4
                        if (App.SelectedProductType.family.ToLower().Contains("el series")) //Check if it is an EL Recorder
                        {
                            await Navigation.PushAsync(new ELRecorderLedsFilterPage(App.SelectedProductType.family, false) { main_product_group = App.SelectedProductType.family });
                        }
                        else
                        {
                            // Case-insensitive: "X-Series" sets the flag, while "X-Series IPX"
                            // leaves it false because of the second test.
                            if (App.SelectedProductType.family.ToLower().Contains("x-series") && !App.SelectedProductType.family.ToLower().Contains("x-series ipx"))
                                pageLedCustomization = true;
                            await Navigation.PushAsync(new FourLedsFilterPage(App.SelectedProductType.family, false, pageLedCustomization) { main_product_group = App.SelectedProductType.family });
                        }
                    }
                }
                else
                {
                    #region Check Login

                    //POST LOGIN on Android
                    if (actionName.Contains("PortalWebPage") && DeviceUtility.DeviceFamily == DeviceFamily.Android)
                    {
                        // The login check covers only Android and only actions whose name contains
                        // "PortalWebPage". Every other platform and action goes straight to the
                        // reflection push below.
                        string emailUser = "";
                        string passwordUser = "";
                        string email = "";

                        #region Token Verification

                        PritaRo.DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out emailUser, out passwordUser, out email);
                        // Credentials count as missing only when all three values read back are
                        // empty strings.
                        if (emailUser == "" && passwordUser == "" && email == "")
                        {
                            bool answer = await DisplayAlert("Login required", "To use this function it is necessary to login first. Do you want to login now?", "Yes", "No");
                            if (answer)
                            {
                                // The destination is remembered before the login page is pushed.
                                // When that page is popped, OnAppearing replays this same action
                                // with these same arguments.
                                postActionName = actionName;
                                postParamList = parametersList;

                                await Navigation.PushAsync(new PartnersPortalLoginPage(""));
                                return;
                            }
                            else
                            {
                                // Declining the login pops this menu page itself, not just the
                                // alert.
                                await Navigation.PopAsync();
                                return;
                            }
                        }

                        #endregion
                    }

                    // The page class is resolved by name inside the PritaRo namespace. The string
                    // array becomes the constructor argument list, one string per parameter.
                    // Renaming a page class or changing its constructor breaks every menu file
                    // entry that names it.
                    await Navigation.PushAsync((Page)Activator.CreateInstance(Type.GetType("PritaRo." + actionName), parametersList), true);

                    #endregion
                }
            }
        }

        /// <summary>
        /// Reads the menu resource, parses it into rows, filters them by product, and builds the
        /// page layout. The layout has a top banner, then the list (or a notice when no rows
        /// remain), then an optional footer. If no embedded resource has the given name,
        /// GetManifestResourceStream returns null and the StreamReader constructor throws.
        /// </summary>
        public MainBasePage(string mainPageResourceFileName, string pageTitle, string showInfoBar = "false")
        {
            var assembly = typeof(MainBasePage).GetTypeInfo().Assembly;
            string mainPageContent = "";

            MainResourceFileName = mainPageResourceFileName;

            using (var mainPageStream = new StreamReader(assembly.GetManifestResourceStream("PritaRo.DataFiles.MainPage." + mainPageResourceFileName)))
            {
                mainPageContent = mainPageStream.ReadToEnd();
            }

            // The text is split on Environment.NewLine and the first line is skipped as a header.
            // Each remaining line is split on commas: fields 0, 1 and 3 are passed as they are,
            // field 2 becomes a full image path, and field 4 defaults to "null" when absent. A
            // line with fewer than four fields throws.
            FunctionsList[] functionsList = mainPageContent.Split(new string[] { Environment.NewLine }, StringSplitOptions.None)
                                        .Skip(1)
                                        .Select(line => new { element = line.Split(',') })
                                        .Select(a => new FunctionsList(a.element[0], a.element[1], ImagesUtility.GetImageFullPath(a.element[2]), a.element[3], a.element.Length>4 ? a.element[4]:"null")).ToArray();

            Title = pageTitle;
            // Any value other than exactly "true", including "True", leaves the footer off.
            ShowInfoBar = showInfoBar == "true";

            MainPageListTemplate mainPageList = new MainPageListTemplate();
            ListViewMenu = mainPageList.GetListView();

            #region Filter items according to product type

            // Home page resources are never filtered. On other pages filtering also does nothing
            // when no product type is selected, because filteredList then stays empty and
            // foundRestricted stays false.
            if (!MainResourceFileName.StartsWith("HomePage"))
            {
                bool foundRestricted = false;
                List<FunctionsList> filteredList = new List<FunctionsList>();

                if (App.SelectedProductType.type != ProductCategory.None)
                {
                    foreach (FunctionsList item in functionsList)
                    {
                        #region System planning items adjustment

                        // System planning rows get a 30-unit image and 20-unit vertical padding on
                        // Apple devices and Android phones, while Android tablets keep the
                        // defaults. The items are changed in place, so the change also holds if
                        // the full array is kept.
                        if (MainResourceFileName.StartsWith("SystemPlanning"))
                        {
                            if (DeviceUtility.DeviceFamily == DeviceFamily.Apple ||
                                (DeviceUtility.DeviceFamily == DeviceFamily.Android && !DependencyService.Get<IDeviceInfoService>().IsTablet()))
                            {
                                item.imageHeight = 30;
                                item.rowPadding = new Thickness(0, 20, 0, 20);
                            }
                        }
                        #endregion

                        // A row with no restricted product types is always kept. A row with types
                        // is kept only when the selected type is among them. Then a non-empty
                        // exclusion list wins: the row is dropped if it names the family or model
                        // plus " Series" (model "9248" matches "9248 Series"). The restriction
                        // family list is consulted only when the exclusion list is empty.
                        if (item.restrictedProductTypeList.Count > 0)
                        {
                            foundRestricted = true;

                            if (item.restrictedProductTypeList.Contains(App.SelectedProductType.type))
                            {
                                if (item.exclusionFamilyList.Count > 0)
                                {
                                    if (!item.exclusionFamilyList.Contains(App.SelectedProductType.family) &&
                                        !item.exclusionFamilyList.Contains(App.SelectedProductType.model + " Series"))
                                    {
                                        filteredList.Add(item);
                                    }
                                }
                                else if (item.restrictionFamilyList.Count > 0)
                                {
                                    if (item.restrictionFamilyList.Contains(App.SelectedProductType.family))
                                    {
                                        filteredList.Add(item);
                                    }
                                }
                                else
                                {
                                    filteredList.Add(item);
                                }
                            }
                        }
                        else
                        {
                            filteredList.Add(item);
                        }
                    }
                }

                // The filtered list replaces the parsed one only if at least one row carried a
                // restriction. Otherwise every parsed row is shown.
                if (foundRestricted)
                {
                    functionsList = filteredList.ToArray();
                }
            }

            #endregion

            // The list view keeps a reference to this array. The row count checked further down
            // uses the same possibly-filtered array.
            ListViewMenu.ItemsSource = functionsList;

            #region Set main content GUI

            ListViewMenu.HorizontalOptions = LayoutOptions.FillAndExpand;
            ListViewMenu.VerticalOptions = LayoutOptions.FillAndExpand;
            ListViewMenu.ItemSelected += ItemSelectedEvent;
            // Scale 0.9 shrinks the drawn list to 90% around its centre without changing the grid
            // space it is given.
            ListViewMenu.Scale = 0.9;

            // Only Android phones get the 5-unit upward shift; tablets and Apple devices keep the
            // default margin.
            if (DeviceUtility.DeviceFamily == DeviceFamily.Android &&
                (DeviceUtility.DeviceFamily == DeviceFamily.Android && !DependencyService.Get<IDeviceInfoService>().IsTablet()))
            {
                ListViewMenu.Margin = new Thickness(0, -5, 0, 0);
            }

            #endregion

            #region Set Top Bar

            Image MainImage = new Image();
            MainImage.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("guru_title.png"));
            MainImage.HorizontalOptions = LayoutOptions.FillAndExpand;
            MainImage.VerticalOptions = LayoutOptions.FillAndExpand;
            MainImage.BackgroundColor = Color.Transparent;

            AbsoluteLayout MainInfoAbsoluteLayout = new AbsoluteLayout();
            // With AbsoluteLayoutFlags.All the rectangle is proportional: the title image starts
            // at 20% of the bar width, spans the remaining 80%, and takes the full bar height.
            MainInfoAbsoluteLayout.Children.Add(MainImage, new Rectangle(.2, 0, .8, 1), AbsoluteLayoutFlags.All);
            MainInfoAbsoluteLayout.BackgroundColor = Color.FromRgb(172, 202, 226);

            #endregion

            #region "No Options" Label

            // Shown in the list's place when filtering leaves zero rows. At most three lines are
            // displayed.
            CustomLabel NoOptionsAlertLabel = new CustomLabel();
            NoOptionsAlertLabel.Text = "The selected product does not support any features from this section, other than the ones presented in the bottom bar";
            NoOptionsAlertLabel.TextColor = Color.White;

            NoOptionsAlertLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            NoOptionsAlertLabel.VerticalOptions = LayoutOptions.StartAndExpand;

            NoOptionsAlertLabel.MaxLines = 3;
            NoOptionsAlertLabel.Margin = new Thickness(10, 10, 10, 0);
            NoOptionsAlertLabel.FontAttributes = FontAttributes.Bold;

            #endregion

            #region Main Grid articulation

            // The footer grid holds icons in a star-sized row 0 and labels in a fixed-height row
            // 1. That height is 10 on Apple, 25 on tablets and 15 elsewhere, the same values
            // CreateInfoLabelButton uses for HeightRequest.
            Grid MainBottomFooterInfo = new Grid();
            MainBottomFooterInfo.IsVisible = true;
            MainBottomFooterInfo.BackgroundColor = Color.Black;
            MainBottomFooterInfo.HeightRequest = 10;
            MainBottomFooterInfo.Padding = new Thickness(10, 5, 10, 10);

            RowDefinitionCollection row = new RowDefinitionCollection();
            RowDefinition row0 = new RowDefinition();
            RowDefinition row1 = new RowDefinition();

            row0.Height = new GridLength(10, GridUnitType.Star);


            if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                row1.Height = new GridLength(10);
            else if(DependencyService.Get<IDeviceInfoService>().IsTablet())
                row1.Height = new GridLength(25);
            else 
                row1.Height = new GridLength(15);

            row.Add(row0);
            row.Add(row1);

            ColumnDefinitionCollection column = new ColumnDefinitionCollection();
            ColumnDefinition column0 = new ColumnDefinition();
            ColumnDefinition column1 = new ColumnDefinition();
            ColumnDefinition column2 = new ColumnDefinition();
            ColumnDefinition column3 = new ColumnDefinition();

            column0.Width = new GridLength(1, GridUnitType.Star);
            column1.Width = new GridLength(1, GridUnitType.Star);
            column2.Width = new GridLength(1, GridUnitType.Star);
            column3.Width = new GridLength(1, GridUnitType.Star);

            column.Add(column0);
            column.Add(column1);

            MainBottomFooterInfo.RowDefinitions = row;
            MainBottomFooterInfo.ColumnDefinitions = column;

            #endregion

            #region Main Grid bottom bar

            // Subscribed once here. The same recognizer instance is attached to every view made by
            // CreateInfoImageButton and CreateInfoLabelButton.
            recognizerBottomInfoSelect.Tapped += RecognizerBottomInfoSelect_Tapped;

            // Icons go in row 0 and labels in row 1, in columns 0 to 3 in the same order. The tap
            // handler compares sender against these fields, so the instances added to the grid
            // must be the ones stored here.
            DocumentationButton = CreateInfoImageButton("documentation.png");
            KnowledgeBaseButton = CreateInfoImageButton("knowledgebase.png");
            HowToButton = CreateInfoImageButton("knowledgebase.png");
            TrainingButton = CreateInfoImageButton("trainingtutorials.png");

            MainBottomFooterInfo.Children.Add(DocumentationButton, 0, 0);
            MainBottomFooterInfo.Children.Add(KnowledgeBaseButton, 1, 0);
            MainBottomFooterInfo.Children.Add(HowToButton, 2, 0);
            MainBottomFooterInfo.Children.Add(TrainingButton, 3, 0);

            DocumentationLabel = CreateInfoLabelButton("Documentation");
            KnowledgeBaseLabel = CreateInfoLabelButton("Knowledge Base");
            HowToLabel = CreateInfoLabelButton("How-To");
            TrainingLabel = CreateInfoLabelButton("Videos");

            MainBottomFooterInfo.Children.Add(DocumentationLabel, 0, 1);
            MainBottomFooterInfo.Children.Add(KnowledgeBaseLabel, 1, 1);
            MainBottomFooterInfo.Children.Add(HowToLabel, 2, 1);
            MainBottomFooterInfo.Children.Add(TrainingLabel, 3, 1);

            #endregion

            #region Gap for the iPhoneX

            StackLayout iPhoneXLayout = new StackLayout();
            iPhoneXLayout.BackgroundColor = Color.Black;
            iPhoneXLayout.VerticalOptions = LayoutOptions.FillAndExpand;

            #endregion

            #region Main Grid

            // The main grid rows are 15, 5, 45, 30 and 5 stars, plus a sixth footer row only when
            // ShowInfoBar is set. Without the footer the list rows get 75 of 100 stars. With a
            // 10-star footer they get 75 of 110, about 68%; with a 15-star footer, 75 of 115,
            // about 65%.
            MainGrid = new Grid();
            RowDefinitionCollection rowGrid = new RowDefinitionCollection();
            RowDefinition row0Grid = new RowDefinition();
            RowDefinition row1Grid = new RowDefinition();
            RowDefinition row2Grid = new RowDefinition();
            RowDefinition row3Grid = new RowDefinition();
            RowDefinition row4Grid = new RowDefinition();
            RowDefinition rowiPhoneXGrid = new RowDefinition();

            row0Grid.Height = new GridLength(15, GridUnitType.Star);
            row1Grid.Height = new GridLength(5, GridUnitType.Star);
            row2Grid.Height = new GridLength(45, GridUnitType.Star);
            row3Grid.Height = new GridLength(30, GridUnitType.Star);
            row4Grid.Height = new GridLength(5, GridUnitType.Star);
            // The footer row is 10 stars on Apple devices or tablets and 15 stars on other
            // devices.
            if (DeviceUtility.DeviceFamily == DeviceFamily.Apple || 
                DependencyService.Get<IDeviceInfoService>().IsTablet())
                rowiPhoneXGrid.Height = new GridLength(10, GridUnitType.Star);
            else
                rowiPhoneXGrid.Height = new GridLength(15, GridUnitType.Star);

            rowGrid.Add(row0Grid);
            rowGrid.Add(row1Grid);
            rowGrid.Add(row2Grid);
            rowGrid.Add(row3Grid);
            rowGrid.Add(row4Grid);
            if(ShowInfoBar)
                rowGrid.Add(rowiPhoneXGrid);

            MainGrid.RowDefinitions = rowGrid;

            //Ajustment for iPhone X
            if (DependencyService.Get<IDeviceInfoService>().IsIphoneX())
                MainGrid.Margin = new Thickness(MainGrid.Margin.Left, MainGrid.Margin.Top + 15, MainGrid.Margin.Right, MainGrid.Margin.Bottom);

            // The banner takes row 0. Row 1 is left empty as a spacer between the banner and the
            // menu.
            MainGrid.Children.Add(MainInfoAbsoluteLayout, 0, 0);
            // Add(view, 0, 1, 2, 4) places the view in column 0 and spans rows 2 and 3. Either the
            // list or the notice fills that area, never both.
            if (functionsList.Count() > 0)
                MainGrid.Children.Add(ListViewMenu, 0, 1, 2, 4);
            else
                MainGrid.Children.Add(NoOptionsAlertLabel, 0, 1, 2, 4);

            
            if (ShowInfoBar)
            {
                // With App.SafeMargin set, the safe area is turned off and the footer is pulled up
                // 30 units. On Apple devices the footer icons and labels also get matching -30 top
                // margins where they are created.
                if (App.SafeMargin)
                {
                    UseSafeArea = false;
                    MainBottomFooterInfo.Margin = new Thickness(0, -30, 0, 0);
                }
                
                // Row 5 exists only because ShowInfoBar added the sixth row definition above.
                MainGrid.Children.Add(MainBottomFooterInfo, 0, 5);
            }

            Content = MainGrid;

            #endregion
        }

        /// <summary>
        /// Handles taps on the footer, where an icon and its label lead to the same place.
        /// Documentation builds tag searches for the selected product. Knowledge Base requires a
        /// login and can defer its page through postActionName. How-To and Videos open web pages
        /// directly.
        /// </summary>
        private async void RecognizerBottomInfoSelect_Tapped(object sender, EventArgs e)
        {
            // The documentation lookup depends on App.SelectedProductType.tagId; the dictionary
            // built below does not affect which tag is used.
            if (sender == DocumentationButton || sender == DocumentationLabel)
            {
                List<DocumentationTagPage.FolderTagInfo> folderTagInfoList = new List<DocumentationTagPage.FolderTagInfo>();
                List<string> searchManualsTagIdList = new List<string>();
                List<string> searchReleaseNotesTagIdList = new List<string>();
                List<string> searchDatasheetTagIdList = new List<string>();

                Dictionary<string, string> modelTagIdDictionary = new Dictionary<string, string>();

                #region Mobile Camera

                modelTagIdDictionary.Add("6400", "fa18f467-3028-e611-bdf8-061af56289a5");

                #endregion

                #region Vehicle Surveillance

                modelTagIdDictionary.Add("6704", "e118f467-3028-e611-bdf8-061af56289a5");
                modelTagIdDictionary.Add("6708", "e218f467-3028-e611-bdf8-061af56289a5");
                modelTagIdDictionary.Add("6716", "e318f467-3028-e611-bdf8-061af56289a5");
                modelTagIdDictionary.Add("6732", "e418f467-3028-e611-bdf8-061af56289a5");
                modelTagIdDictionary.Add("8732", "e618f467-3028-e611-bdf8-061af56289a5");
                modelTagIdDictionary.Add("8532", "e718f467-3028-e611-bdf8-061af56289a5");
                modelTagIdDictionary.Add("8704", "ea18f467-3028-e611-bdf8-061af56289a5");
                modelTagIdDictionary.Add("RideSafe GT", "eb18f467-3028-e611-bdf8-061af56289a5");
                modelTagIdDictionary.Add("RideSafe MT", "b3dd0ed0-ba97-e711-bdf8-061af56289a5");

                #endregion

                #region Hybrids

                modelTagIdDictionary.Add("4000", "45891e81-c02c-e611-bdf8-061af56289a5");
                modelTagIdDictionary.Add("9264", "6e14a89a-4516-e711-bdf8-061af56289a5");
                modelTagIdDictionary.Add("9248", "f160ddf5-4516-e711-bdf8-061af56289a5");
                modelTagIdDictionary.Add("9132", "8ffde806-4616-e711-bdf8-061af56289a5");

                modelTagIdDictionary.Add("9248 R", "99784528-40fe-e811-bdf8-061af56289a5");
                modelTagIdDictionary.Add("9264 R", "6f875745-40fe-e811-bdf8-061af56289a5");
                modelTagIdDictionary.Add("9132 R", "e922320f-40fe-e811-bdf8-061af56289a5");

                modelTagIdDictionary.Add("9124", "5e56b432-1678-ea11-aa56-06e3bbd741a1");
                modelTagIdDictionary.Add("9124 R", "83afe7fe-cf83-ea11-aa56-06e3bbd741a1");

                modelTagIdDictionary.Add("8724", "95b88df0-5092-e711-bdf8-061af56289a5");
                modelTagIdDictionary.Add("8516 SR", "7b88e88f-bcf7-e711-bdf8-061af56289a5");
                modelTagIdDictionary.Add("8516 RR", "4ebe3db8-bcf7-e711-bdf8-061af56289a5");
                modelTagIdDictionary.Add("8716 P", "346b294b-a638-eb11-aa56-06e3bbd741a1");
                modelTagIdDictionary.Add("8704 S", "148ded6b-a638-eb11-aa56-06e3bbd741a1");
                modelTagIdDictionary.Add("8516", "4ebe3db8-bcf7-e711-bdf8-061af56289a5");

                #endregion

                #region X-Series

                modelTagIdDictionary.Add("X1216", "ba278f86-eb72-eb11-aac4-06b65b34842b");
                modelTagIdDictionary.Add("X1216R", "ba278f86-eb72-eb11-aac4-06b65b34842b");
                modelTagIdDictionary.Add("X1216S", "ba278f86-eb72-eb11-aac4-06b65b34842b");

                modelTagIdDictionary.Add("X1224", "cb3c78a2-eb72-eb11-aac4-06b65b34842b");
                modelTagIdDictionary.Add("X1224R", "cb3c78a2-eb72-eb11-aac4-06b65b34842b");
                modelTagIdDictionary.Add("X1224S", "cb3c78a2-eb72-eb11-aac4-06b65b34842b");

                modelTagIdDictionary.Add("X1232", "3bff43ad-eb72-eb11-aac4-06b65b34842b");
                modelTagIdDictionary.Add("X1232R", "3bff43ad-eb72-eb11-aac4-06b65b34842b");
                modelTagIdDictionary.Add("X1232S", "3bff43ad-eb72-eb11-aac4-06b65b34842b");

                modelTagIdDictionary.Add("X1248", "8c5678b7-eb72-eb11-aac4-06b65b34842b");
                modelTagIdDictionary.Add("X1248R", "8c5678b7-eb72-eb11-aac4-06b65b34842b");
                modelTagIdDictionary.Add("X1248S", "8c5678b7-eb72-eb11-aac4-06b65b34842b");

                modelTagIdDictionary.Add("X1264", "a5c179c0-eb72-eb11-aac4-06b65b34842b");
                modelTagIdDictionary.Add("X1264R", "a5c179c0-eb72-eb11-aac4-06b65b34842b");
                modelTagIdDictionary.Add("X1264S", "a5c179c0-eb72-eb11-aac4-06b65b34842b");

                #endregion

                string productTagId = "";
                // An empty tagId shows a warning, productTagId stays empty, and nothing is pushed.
                if (App.SelectedProductType.tagId != "")
                {
                    productTagId = App.SelectedProductType.tagId;
                }
                else
                {
                    await DisplayAlert("Warning", "Could not found the associated documentation for the selected product", "OK");
                }

                // Three folders are built in the order Datasheet, Manuals, Release Notes. Each
                // searches the product tag plus two fixed tags. The second fixed tag differs per
                // folder and the third is the same in all three.
                if (productTagId != "")
                {
                    searchManualsTagIdList.Add(productTagId);
                    searchManualsTagIdList.Add("0a283a7a-3028-e611-bdf8-061af56289a5");
                    searchManualsTagIdList.Add("973eee5b-3028-e611-bdf8-061af56289a5");

                    searchReleaseNotesTagIdList.Add(productTagId);
                    searchReleaseNotesTagIdList.Add("0e283a7a-3028-e611-bdf8-061af56289a5");
                    searchReleaseNotesTagIdList.Add("973eee5b-3028-e611-bdf8-061af56289a5");
                    
                    searchDatasheetTagIdList.Add(productTagId);
                    searchDatasheetTagIdList.Add("03283a7a-3028-e611-bdf8-061af56289a5");
                    searchDatasheetTagIdList.Add("973eee5b-3028-e611-bdf8-061af56289a5");

                    folderTagInfoList.Add(new DocumentationTagPage.FolderTagInfo() { title = "Datasheet", tagIDList = searchDatasheetTagIdList });
                    folderTagInfoList.Add(new DocumentationTagPage.FolderTagInfo() { title = "Manuals", tagIDList = searchManualsTagIdList });
                    folderTagInfoList.Add(new DocumentationTagPage.FolderTagInfo() { title = "Release Notes", tagIDList = searchReleaseNotesTagIdList });

                    // The selected family is passed as the page's subtitle argument, beside the
                    // folder list.
                    await Navigation.PushAsync(new DocumentationTagPage("Documentation", App.SelectedProductType.family, folderTagInfoList));
                }
            }
            else if (sender == KnowledgeBaseButton || sender == KnowledgeBaseLabel)
            {
                // Unlike the row handler, this login check runs on every platform, not only
                // Android.
                string emailUser = "";
                string passwordUser = "";
                string email = "";

                PritaRo.DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out emailUser, out passwordUser, out email);
                if (emailUser == "" && passwordUser == "" && email == "")
                {
                    bool answer = await DisplayAlert("Login required", "To use this function it is necessary to login first. Do you want to login now?", "Yes", "No");
                    if (answer)
                    {
                        // The pending entry names PortalKnowledgeBasePage with the same three
                        // strings used in the direct push below. That way the reflection replay in
                        // OnAppearing builds an equal page after login.
                        postActionName = "PortalKnowledgeBasePage";
                        postParamList = new string[] { "Knowledge Base", "https://partners.vendor.example/support/knowledge-base/", "true" };

                        await Navigation.PushAsync(new PartnersPortalLoginPage(""));
                        return;
                    }
                    else
                    {
                        // Declining the login pops this menu page.
                        await Navigation.PopAsync();
                        return;
                    }
                }

                await Navigation.PushAsync(new PortalKnowledgeBasePage("Knowledge Base", "https://partners.vendor.example/support/knowledge-base/", "true"));
            }
            else if (sender == HowToButton || sender == HowToLabel)
            {
                // How-To and Videos open GenericWebPage with no credential check.
                await Navigation.PushAsync(new GenericWebPage("How-To", "https://training.vendor.example/howtoarticles"));
            }
            else if (sender == TrainingButton || sender == TrainingLabel)
            {
                await Navigation.PushAsync(new GenericWebPage("Training Videos", "https://training.vendor.example"));
            }
        }

        #region Events

        /// <summary>
        /// Runs on the first display and again each time a pushed page is popped back to this one.
        /// It resets the tap guard first, so the menu accepts a new tap after returning. A pending
        /// login destination is then either opened or abandoned. Otherwise, product-specific menus
        /// close themselves when no product family is selected.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            listItemTapped = false;
            ListViewMenu.VerticalIndicator = ScrollBarVisibility.Always;

            if (postActionName != "")
            {
                string emailUser = "";
                string passwordUser = "";
                string email = "";

                #region Token Verification

                // Credentials are read again after the login page closes. If they are still empty
                // the user did not log in, and this page is popped instead of opening the
                // destination.
                PritaRo.DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out emailUser, out passwordUser, out email);
                if (emailUser == "" && passwordUser == "" && email == "")
                {
                    await Navigation.PopAsync();
                }
                else
                {
                    // Same reflection rule as the row handler: postParamList must match a
                    // constructor of the named PritaRo page, one string per parameter.
                    await Navigation.PushAsync((Page)Activator.CreateInstance(Type.GetType("PritaRo." + postActionName), postParamList), true);
                }

                //Clear
                postActionName = "";
                // Cleared on both branches, so the pending action is tried at most once.
                postParamList = null;

                #endregion
            }
            else
            {
                // Only these three menu families need a selected product. Other menus skip the
                // check.
                if (MainResourceFileName.StartsWith("ProductTroubleshoot") ||
                    MainResourceFileName.StartsWith("ProductInstall_Upgrade") ||
                    MainResourceFileName.StartsWith("Audit_Asset"))
                {
                    bool needToGoBack = false;
                    if (App.SelectedProductType.family == "")
                    {
                        needToGoBack = true;
                        // The page title is inserted into the message, so the warning names the
                        // section being opened.
                        await DisplayAlert("Warning", "To access " + Title + " you need to select a product type from the main home page.", "OK");
                    }

                    if (needToGoBack)
                    {
                        await Navigation.PopAsync();
                    }
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        #endregion

        /// <summary>
        /// Creates one footer label: white text on black, centred, width 200, sharing the footer
        /// tap recognizer. The font is scaled from the label's default size by 0.6 on Apple, 1.3 on
        /// tablets and 0.8 elsewhere; a default of 14 would become 8.4, 18.2 or 11.2. HeightRequest
        /// matches the footer's label row height for each device type.
        /// </summary>
        protected Label CreateInfoLabelButton(string textLabel)
        {
            Label labelButton = new Label();
            labelButton.Text = textLabel;
            labelButton.TextColor = Color.White;
            labelButton.BackgroundColor = Color.Black;
            labelButton.WidthRequest = 200;

            labelButton.HorizontalTextAlignment = TextAlignment.Center;
            labelButton.VerticalTextAlignment = TextAlignment.Center;

            if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
            {
                labelButton.HeightRequest = 10;
                labelButton.FontSize = labelButton.FontSize * 0.6;

                // With SafeMargin on Apple, the label moves up 30 units and its text aligns to the
                // top, matching the -30 margin given to the footer and icons.
                if (App.SafeMargin)
                {
                    labelButton.Margin = new Thickness(0, -30, 0, 0);
                    labelButton.VerticalTextAlignment = TextAlignment.Start;
                }
            }
            else if (DependencyService.Get<IDeviceInfoService>().IsTablet())
            {
                labelButton.HeightRequest = 25;
                labelButton.FontSize = labelButton.FontSize * 1.3;
            }
            else
            {
                labelButton.HeightRequest = 15;
                labelButton.FontSize = labelButton.FontSize * 0.8;
            }

            // Without the shared recognizer a tap on this label would not reach
            // RecognizerBottomInfoSelect_Tapped.
            labelButton.GestureRecognizers.Add(recognizerBottomInfoSelect);

            return labelButton;
        }

        /// <summary>
        /// Creates one footer icon from the named image file, fitted without cropping and centred
        /// in its cell. It is attached to the same shared tap recognizer as the labels.
        /// </summary>
        protected Image CreateInfoImageButton(string iconName)
        {
            Image imageButton = new Image();
            imageButton.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(iconName));
            imageButton.Aspect = Aspect.AspectFit;
            imageButton.IsVisible = true;
            imageButton.BackgroundColor = Color.Black;
            imageButton.HorizontalOptions = LayoutOptions.CenterAndExpand;
            imageButton.VerticalOptions = LayoutOptions.CenterAndExpand;

            imageButton.GestureRecognizers.Add(recognizerBottomInfoSelect);

            // Applies the same -30 top margin as the labels, only on Apple devices with
            // SafeMargin, so icons and labels stay aligned.
            if (DeviceUtility.DeviceFamily == DeviceFamily.Apple && App.SafeMargin)
            {
                imageButton.Margin = new Thickness(0, -30, 0, 0);
            }

            return imageButton;
        }
    }
}

/*
 * Builds a product-category screen: a three-slot horizontal carousel of category frames, a row of
 * dots with one per category, and one item list per category stacked in the same place so that
 * only the current one shows. The constructor reads a category index CSV and one item CSV per
 * category from embedded resources. Swiping or tapping a dot changes the shared current-page index
 * oldPage, which picks the visible list, the lit dot and the images in the three slots. After a
 * swipe the carousel is moved back to its middle slot, so there are always a previous and a next
 * frame on either side. The page leaves by pushing a page type built by reflection from the tapped
 * item, and it saves the lit dot's index when it disappears.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using System.Reflection;

namespace PritaRo

{
    public class MainProductPage : CustomContentPage
    {
        /// <summary>
        /// Public static so that other code can read or set it without an instance of this page.
        /// </summary>
        public static string lmsId = "";

        /// <summary>
        /// One list per category row in the index file, in file order; a category index is used to
        /// look up this array, dots and listMainProductPageIndex.
        /// </summary>
        public CustomListView[] listView;
        CustomScrollView scrollView;
        DotImage[] dots;

        /// <summary>
        /// Ends up as 3 by the end of the constructor, one page per carousel slot, and is handed to
        /// the scroll view as its Pages.
        /// </summary>
        int PagesNumber;
        public double screenWidth;
        /// <summary>
        /// Set when an item is selected and cleared in OnAppearing, or straight after the Apple
        /// web-page case, so a second selection before navigation finishes is ignored.
        /// </summary>
        bool listItemTapped = false;
        MainPageScrollFrame[] scrollFrameArray;
        Grid grid;
        /// <summary>
        /// Category shown first, read from the database; it also becomes the scroll view's
        /// StartingPage.
        /// </summary>
        public int initialPosProduct;
        StackLayout frameLayout;
        /// <summary>
        /// One row per category: [0] frame image file, [1] frame label, [2] name of the embedded
        /// CSV that holds that category's items.
        /// </summary>
        string[][] listMainProductPageIndex;

        /// <summary>
        /// Handles a tap on a row of any category list. Every selection is cleared at once so the
        /// same row can be chosen again later. The row's ActionToPerform names the page to open and
        /// its Parameter holds the arguments.
        /// </summary>
        async public void ItemSelectedEvent(object sender, SelectedItemChangedEventArgs e)
        {
            // A selection that arrives while a tap is still being handled is only cleared;
            // clearing it raises this event again with a null item.
            if (listItemTapped)
            {
                CustomListView lv = (CustomListView)sender;
                lv.SelectedItem = null;
            }
            else
            {
                if (e.SelectedItem != null)
                {
                    listItemTapped = true;
                    CustomListView lv = (CustomListView)sender;
                    lv.SelectedItem = null;

                    var item = (FunctionsList)e.SelectedItem;
                    string actionToPerform = item.ActionToPerform;

                    // Splits on '*' and drops empty pieces, so "*a**b*" gives ["a", "b"].
                    string[] parametersList = item.Parameter.Split('*').Where(param => param != "").ToArray<string>();

                    // Matches any action name that contains GenericWebPage, not only an exact
                    // match.
                    if (actionToPerform.Contains("GenericWebPage"))
                    {
                        // On Apple devices the URL goes to the platform stream service instead of
                        // a pushed page; it needs at least two parameters, because the second one
                        // is the URL.
                        if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                        {
                            await Task.Run(() =>
                           {
                               DependencyService.Get<IStreamService>().OpenUrl(parametersList[1]);
                           });
                            // No page is pushed here, so OnAppearing will not reset the flag and
                            // it has to be cleared now.
                            listItemTapped = false;
                        }
                        else
                        {
                            if (CheckIfAlreadyTapped())
                            {
                                return;
                            }
                            // The page type is found by name in the PritaRo namespace and must
                            // have a constructor taking the parameter strings as separate
                            // arguments.
                            await Navigation.PushAsync((Page)Activator.CreateInstance(Type.GetType("PritaRo." + actionToPerform), parametersList), true);
                        }
                    }
                    else
                    {
                        if (CheckIfAlreadyTapped())
                        {
                            return;
                        }
                        // Same reflective construction as the web-page branch; the named type has
                        // to exist in PritaRo and derive from Page, or the cast or the creation
                        // throws.
                        await Navigation.PushAsync((Page)Activator.CreateInstance(Type.GetType("PritaRo." + actionToPerform), parametersList), true);
                    }
                }
            }
        }

        /// <summary>
        /// Last horizontal offset that was handled; a Scrolled event with the same X is ignored.
        /// </summary>
        double lastArgX = -1;

        /// <summary>
        /// The three carousel slots: index 0 is previous, 1 is current, 2 is next. The views in
        /// these slots stay the same and only their image sources and texts are changed.
        /// </summary>
        Image[] frameImages = new Image[3];
        Label[] frameLabels = new Label[3];
        /// <summary>
        /// Lets the first Scrolled event be ignored once when the view starts at X 0 but is meant
        /// to show a later starting page.
        /// </summary>
        bool firstTimeScrolled = true;
        /// <summary>
        /// Set just before the code moves the view back to the middle slot, so that the Scrolled
        /// event this causes is swallowed.
        /// </summary>
        bool disableScroll = false;
        /// <summary>
        /// Index of the current category; -1 until a swipe or a dot tap first sets it.
        /// </summary>
        int oldPage = -1;
        /// <summary>
        /// Used only when initialPosProduct is 0 and the device is not Apple: the first recentering
        /// then leaves DisableTemporaryScroll unset.
        /// </summary>
        bool firstTimeDisableAnimation = true;

        /// <summary>
        /// screenSize is the width of each carousel frame, while screenWidth is the step used to
        /// turn scroll offsets into slot numbers.
        /// </summary>
        public MainProductPage(double screenSize, double screenWidth)
        {
            PagesNumber = 2;
            initialPosProduct = DatabaseHandler.LastPosProductPage.GetLastPos();

            this.screenWidth = screenWidth;
            var assembly = typeof(MainProductPage).GetTypeInfo().Assembly;
            using (var stream1 = new StreamReader(assembly.GetManifestResourceStream("PritaRo.DataFiles.ProductsPage.Items.csv")))
            {

                String fileList = stream1.ReadToEnd();
                // Splits only on the platform newline, so the resource's line endings have to
                // match it; every line after the header, including a trailing one, needs at least
                // three comma fields.
                string[] fileLines = fileList.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                listMainProductPageIndex = fileLines.Skip(1).Select(line => new { line, fields = line.Split(',') })
                             .Select(a => new string[] { a.fields[0], a.fields[1], a.fields[2] })
                             .ToArray();
            }

            // The templates are used only to build the list views; one list is made for each index
            // row before any items are loaded.
            MainPageListTemplate[] mainPagelistTemplate = new MainPageListTemplate[listMainProductPageIndex.Length];
            listView = new CustomListView[listMainProductPageIndex.Length];

            for (int j = 0; j < listMainProductPageIndex.Length; j++)
            {
                mainPagelistTemplate[j] = new MainPageListTemplate();
                listView[j] = mainPagelistTemplate[j].GetListView();
            }

            AbsoluteLayout contentLay = new AbsoluteLayout();

            // k keeps each item file in step with listView[k], because both follow the order of
            // the index rows.
            int k = 0;
            foreach (string[] mainProductPageItem in listMainProductPageIndex)
            {
                using (var stream1 = new StreamReader(assembly.GetManifestResourceStream("PritaRo.DataFiles.ProductsPage." + mainProductPageItem[2])))
                {
                   
                    String fileList = stream1.ReadToEnd();
                    string[] fileLines = fileList.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

                    // When the device service refuses asset tracking, the first line containing
                    // "MOBILE ASSET TRACKING" is removed; count is that line's index, and if no
                    // line matches, add stays false and nothing is removed.
                    if (!DependencyService.Get<IDeviceInfoService>().OkForMobileAssetTracking())
                    {
                        bool add = false;
                        int count = 0;
                        foreach (string line in fileLines)
                        {
                            if(line.Contains("MOBILE ASSET TRACKING"))
                            {
                                add = true;
                                break;
                            }
                            count++;
                        }

                        if(add)
                        {
                            fileLines = fileLines.Where((source, index) => index != count).ToArray();
                        }
                    }

                    // Header skipped; fields 0–3 are required on each line, and the fifth is
                    // optional and defaults to an empty string.
                    var ListOfItemsForMainPage = fileLines.Skip(1).Select(line => new { line, fields = line.Split(',') })
                                 .Select(a => new FunctionsList(
                                     a.fields[0],
                                     a.fields[1],
                                     ImagesUtility.GetImageFullPath(a.fields[2]),
                                     a.fields[3],
                                     a.fields.Length > 4 ? a.fields[4] : ""))
                                 .ToList();

                    // First() and Last() throw on an empty list, so each item file needs at least
                    // one data line after the header; with a single line, both flags land on the
                    // same entry.
                    ListOfItemsForMainPage.First().notFirst = 0;
                    ListOfItemsForMainPage.Last().notLast = 0;

                    listView[k].ItemsSource = ListOfItemsForMainPage;
                    // All lists cover the same area (proportional 0,0,1,1); only the starting
                    // category's list is visible.
                    listView[k].IsVisible = k == initialPosProduct;
                    listView[k].ItemSelected += ItemSelectedEvent;
                    listView[k].Scale = 0.9;
                    contentLay.Children.Add(listView[k], new Rectangle(0.0, 0, 1f, 1f), AbsoluteLayoutFlags.All);
                    k++;
                }
            }


            TapGestureRecognizer recog = new TapGestureRecognizer();
            recog.Tapped += recog_Tapped;

            TapGestureRecognizer recog1 = new TapGestureRecognizer();
            recog1.Tapped += recog1_Tapped;

            TapGestureRecognizer recog2 = new TapGestureRecognizer();
            recog2.Tapped += recog2_Tapped;

            // The strip holds three slots of screenWidth each.
            double contentSizes = screenWidth * 3;

            frameLayout = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Padding = 0, WidthRequest = contentSizes };

            scrollFrameArray = new MainPageScrollFrame[listMainProductPageIndex.Length];

            // Only the current category and its two wrapped neighbours go into the three carousel
            // slots: previous in slot 0, current in slot 1, next in slot 2. With fewer than three
            // categories, a slot whose category already fills another slot gets a frame of its own.
            int curPage = initialPosProduct;
            // Wraps around: with 4 categories and curPage 0, prevPage is 3 and newPage is 1; with
            // curPage 3, prevPage is 2 and newPage is 0.
            int prevPage = curPage >= 1 ? curPage - 1 : listMainProductPageIndex.Length - 1;
            int newPage = curPage <= (listMainProductPageIndex.Length - 2) ? curPage + 1 : 0;

            MainPageScrollFrame[] arrayHelperFrame = new MainPageScrollFrame[3];

            for (int j = 0; j < listMainProductPageIndex.Length; j++)
            {
                string imgPath = ImagesUtility.GetImageFullPath(listMainProductPageIndex[j][0]);

                // The flag is true only for frames that sit in one of the three slots.
                bool isSmallForLoad = false;
                if (j == newPage || j == prevPage || j == curPage)
                {
                    isSmallForLoad = true;
                }

                // A frame is built for every category, but only the ones copied into
                // arrayHelperFrame are put on screen.
                scrollFrameArray[j] = new MainPageScrollFrame(imgPath, recog1, listMainProductPageIndex[j][1], isSmallForLoad);
                scrollFrameArray[j].WidthRequest = screenSize;

                if (j == newPage || j == prevPage || j == curPage)
                {
                    // A category equal to both curPage and another slot goes to slot 1, since
                    // curPage is tested first.
                    int arrayIndex = 0;
                    if (j == curPage)
                    {
                        arrayIndex = 1;
                    }
                    else if (j == newPage)
                    {
                        arrayIndex = 2;
                    }

                    arrayHelperFrame[arrayIndex] = scrollFrameArray[j];

                    frameImages[arrayIndex] = scrollFrameArray[j].GetImage();
                    frameLabels[arrayIndex] = scrollFrameArray[j].GetLabel();
                }
            }

            int[] slotPages = { prevPage, curPage, newPage };
            for (int s = 0; s < 3; s++)
            {
                // A view can be in only one parent, so a slot left empty by the duplicate case
                // gets a new frame for the category it should show.
                if (arrayHelperFrame[s] == null)
                {
                    arrayHelperFrame[s] = new MainPageScrollFrame(ImagesUtility.GetImageFullPath(listMainProductPageIndex[slotPages[s]][0]), recog1, listMainProductPageIndex[slotPages[s]][1], true);
                    arrayHelperFrame[s].WidthRequest = screenSize;
                    frameImages[s] = arrayHelperFrame[s].GetImage();
                    frameLabels[s] = arrayHelperFrame[s].GetLabel();
                }
            }

            // Slot order in the strip is previous, current, next, so the middle slot starts at X =
            // screenWidth.
            foreach (var item in arrayHelperFrame)
            {
                frameLayout.Children.Add(item);
            }

            PagesNumber = listMainProductPageIndex.Length;

            PagesNumber = 3;

            scrollView = new CustomScrollView
            {
                Content = frameLayout,
                Orientation = ScrollOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Position = new Point(0, 0),
                Padding = 0,
                AnimateScroll = false,
                Pages = PagesNumber
            };
            scrollView.Scrolled += scrollView_Scrolled;

            StackLayout dotLayout = new StackLayout { IsEnabled = true, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.CenterAndExpand, Orientation = StackOrientation.Horizontal };


            // One dot per category; dot id equals the category index, and the lit dot is what
            // OnDisappearing saves.
            dots = new DotImage[listMainProductPageIndex.Count()];

            for (int j = 0; j < listMainProductPageIndex.Count(); j++)
            {
                dots[j] = new DotImage(ImagesUtility.GetImageFullPath("doton.png"), ImagesUtility.GetImageFullPath("dotoff.png"));
                dots[j].StatusOn = j == initialPosProduct;
                dots[j].id = j;

                var gesturesRecognizersdot1 = new TapGestureRecognizer();
                dots[j].GestureRecognizers.Add(gesturesRecognizersdot1);
                // A dot tap jumps straight to its category without scrolling: it lights only that
                // dot, sets oldPage, refills all three slots around it with wrap-around, and shows
                // only that category's list.
                gesturesRecognizersdot1.Tapped += (sender, e) =>
                {
                    int listLength = listView.Length;
                    DotImage dot = (DotImage)sender;

                    foreach (var dotinner in dots)
                    {
                        if (dotinner.id == dot.id)
                        {
                            dotinner.StatusOn = true;
                        }
                        else
                        {
                            dotinner.StatusOn = false;
                        }
                    }

                    int index = dot.id;
                    oldPage = index;
                    // With 4 categories and dot 0 tapped: preIndex is 3 and postIndex is 1.
                    int preIndex = oldPage > 0 ? oldPage - 1 : listLength - 1;
                    int postIndex = oldPage < listLength - 1 ? oldPage + 1 : 0;

                    frameImages[0].Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(listMainProductPageIndex[preIndex][0]));
                    frameImages[1].Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(listMainProductPageIndex[oldPage][0]));
                    frameImages[2].Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(listMainProductPageIndex[postIndex][0]));
                    frameLabels[0].Text = listMainProductPageIndex[preIndex][1];
                    ;
                    frameLabels[1].Text = listMainProductPageIndex[oldPage][1];
                    ;
                    frameLabels[2].Text = listMainProductPageIndex[postIndex][1];
                    ;

                    foreach (CustomListView item in listView)
                    {
                        if (item == listView[oldPage])
                        {
                            item.IsVisible = true;
                            item.VerticalIndicator = ScrollBarVisibility.Always;
                        }
                        else
                        {
                            item.IsVisible = false;
                        }
                    }
                };

                dotLayout.Children.Add(dots[j]);
            }



            // Rows from the top: title image, carousel, dots, item lists; the fifth row holds no
            // child.
            grid = new Grid();
            RowDefinitionCollection Rows1 = new RowDefinitionCollection();
            RowDefinition Row1 = new RowDefinition();
            RowDefinition Row2 = new RowDefinition();
            RowDefinition Row3 = new RowDefinition();
            RowDefinition Row4 = new RowDefinition();
            RowDefinition Row5 = new RowDefinition();

            Row1.Height = new GridLength(15, GridUnitType.Absolute);
            Row2.Height = new GridLength(35, GridUnitType.Absolute);
            Row3.Height = new GridLength(5, GridUnitType.Absolute);
            Row4.Height = new GridLength(40, GridUnitType.Absolute);
            Row5.Height = new GridLength(5, GridUnitType.Absolute);
            Rows1.Add(Row1);
            Rows1.Add(Row2);
            Rows1.Add(Row3);
            Rows1.Add(Row4);
            Rows1.Add(Row5);
            grid.RowDefinitions = Rows1;

            Image imgStopRating = new Image();
            imgStopRating.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("guru_title.png"));
            imgStopRating.HorizontalOptions = LayoutOptions.FillAndExpand;
            imgStopRating.VerticalOptions = LayoutOptions.FillAndExpand;
            imgStopRating.BackgroundColor = Color.Transparent;


            // Used by scrollView_Scrolled as the current category until oldPage is set.
            scrollView.StartingPage = initialPosProduct;

            AbsoluteLayout stackLayoutToFocus = new AbsoluteLayout();
            stackLayoutToFocus.Children.Add(imgStopRating, new Rectangle(0.2, 0.0, 0.8, 1.0), AbsoluteLayoutFlags.All);

            stackLayoutToFocus.BackgroundColor = Color.FromRgb(172, 202, 226);

            // Moves the grid down by 15 more on devices the device service reports as iPhone X.
            if (DependencyService.Get<IDeviceInfoService>().IsIphoneX())
            {
                grid.Margin = new Thickness(grid.Margin.Left, grid.Margin.Top + 15, grid.Margin.Right, grid.Margin.Bottom);
            }

            grid.Children.Add(stackLayoutToFocus, 0, 0);
            grid.Children.Add(scrollView, 0, 1);
            grid.Children.Add(dotLayout, 0, 2);
            grid.Children.Add(contentLay, 0, 3);

            // On Android the grid starts hidden and OnAppearing fades it in or shows it.
            if (Device.RuntimePlatform == "Android")
            {
                grid.Opacity = 0;
            }
            Content = grid;
        }

        /// <summary>
        /// Resets the static issue fields on WarrantyCheckPage each time this page shows. On the
        /// first appearance it fades in or shows the content and moves the carousel to its middle
        /// slot; on later ones it sets disableScrollView so that scroll events keep the carousel
        /// centred until the user drags.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            {
                WarrantyCheckPage.issueFromTroubleshooting = "";
                WarrantyCheckPage.issueCodeFromTroubleshooting = "";
                if (firstTime)
                {
                    if (App.animationActivated)
                    {
                        if (Device.RuntimePlatform == "Android")
                        {
                            // On Android the first animation does nothing for 2000 ms and acts as
                            // a delay; only its finished callback fades the grid in over another
                            // 2000 ms.
                            this.Animate("animation", d =>
                            {
                            }, 0, 1, 1, 2000, easing: Easing.Linear, finished: (dd, cc) =>
                            {
                                this.Animate("animation", d =>
                                {
                                    grid.Opacity = d;
                                }, 0, 1, 1, 2000, easing: Easing.Linear);
                            });
                        }
                        else
                        {
                            // On other platforms the saved main page is faded in over 1500 ms, not
                            // this page's grid.
                            this.Animate("animation", d =>
                            {
                                App.savedMainPage.Opacity = d;
                            }, 0, 1, 1, 1500, easing: Easing.Linear);
                        }
                    }
                    else
                    {
                        if (Device.RuntimePlatform == "Android")
                        {
                            grid.Opacity = 1;
                        }
                        else
                        {
                            App.savedMainPage.Opacity = 1;
                        }
                    }
                }
                else
                {
                    disableScrollView = true;
                }

                // Clears the item-tap guard after returning from a pushed page.
                listItemTapped = false;

                if (firstTime)
                {
                    // Slot 1 is the middle of the three-slot strip.
                    scrollView.Position = new Point(1 * screenWidth, 0);
                }

                firstTime = false;
                listView[0].VerticalIndicator = ScrollBarVisibility.Always;
            }
        }

        /// <summary>
        /// Stores the lit dot's index as the next starting category. If no dot is lit, for example
        /// in the middle of a swipe, 0 is stored; if several are lit, the last one wins.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            int pageSel = 0;

            foreach (DotImage dot in dots)
            {
                if (dot.StatusOn)
                {
                    pageSel = dot.id;
                }
            }

            DatabaseHandler.LastPosProductPage.SetLastPos(pageSel);
        }

        void recog1_Tapped(object sender, EventArgs e)
        {
        }

        void recog_Tapped(object sender, EventArgs e)
        {
        }

        void recog2_Tapped(object sender, EventArgs e)
        {
        }

        bool firstTime = true;
        bool disableScrollView = false;

        /// <summary>
        /// Works on each horizontal scroll change. An offset that is a whole number of screen
        /// widths means the view has settled on a slot; any other offset means a drag is in
        /// progress. Landing on slot 0 or 2 moves oldPage back or forward, refills the slots and
        /// moves the view back to slot 1.
        /// </summary>
        private async void scrollView_Scrolled(ScrollView arg1, Rectangle arg2)
        {
            // Set by OnAppearing on a return visit: settled events snap back to the middle and
            // keep scrolling held, until an event at a non-slot offset shows a real drag and
            // releases the hold.
            if (disableScrollView)
            {
                if (arg2.X % screenWidth != 0)
                {
                    disableScrollView = false;
                    scrollView.DisableTemporaryScroll = false;
                }
                else
                {
                    scrollView.Position = new Point(1 * screenWidth, 0);
                    scrollView.DisableTemporaryScroll = true;
                    return;
                }
            }

            int listLength = listView.Length;

            // This is the event caused by the code's own move back to the middle, so it only turns
            // animation back on.
            if (disableScroll)
            {
                scrollView.AnimateScroll = true;
                disableScroll = false;
                return;
            }

            if (lastArgX == arg2.X)
            {
                return;
            }

            // Ignores the first X 0 event once when the carousel should start on a later category.
            if (firstTimeScrolled && arg2.X == 0 && scrollView.StartingPage > 0)
            {
                firstTimeScrolled = false;
                return;
            }

            firstTimeScrolled = false;

            lastArgX = arg2.X;

            if ((arg2.X % screenWidth) == 0)
            {
                // Settled on the middle slot: the current category (or StartingPage if none yet)
                // gets its list and dot shown and every other one hidden.
                if (arg2.X / screenWidth == 1)
                {
                    if (oldPage == -1)
                    {
                        oldPage = scrollView.StartingPage;
                    }

                    listView[oldPage].IsVisible = true;
                    listView[oldPage].VerticalIndicator = ScrollBarVisibility.Always;
                    dots[oldPage].StatusOn = true;
                    for (int i = 0; i < listLength; i++)
                    {
                        if (listView[i].IsVisible && oldPage != i)
                        {
                            listView[i].IsVisible = false;
                        }

                        if (dots[i].StatusOn && oldPage != i)
                        {
                            dots[i].StatusOn = false;
                        }
                    }
                }
                else
                {
                    bool addPage = false;
                    // X / screenWidth is 2 for the next slot and 0 for the previous one.
                    if (arg2.X / screenWidth == 2)
                    {
                        addPage = true;
                    }

                    int newPage = scrollView.StartingPage;

                    // If no page has been recorded yet, StartingPage is used without stepping;
                    // otherwise it steps by one and wraps: with 4 categories, going forward from 3
                    // gives 0 and going back from 0 gives 3.
                    if (oldPage != -1)
                    {
                        if (addPage)
                        {
                            newPage = oldPage + 1;
                        }
                        else
                        {
                            newPage = oldPage - 1;
                        }
                    }

                    if (addPage)
                    {
                        if (newPage >= listLength)
                        {
                            newPage = 0;
                        }

                        oldPage = newPage;
                    }
                    else
                    {
                        if (newPage < 0)
                        {
                            newPage = listLength - 1;
                        }

                        oldPage = newPage;
                    }

                    listView[oldPage].IsVisible = true;
                    listView[oldPage].VerticalIndicator = ScrollBarVisibility.Always;
                    dots[oldPage].StatusOn = true;
                    for (int i = 0; i < listLength; i++)
                    {
                        if (listView[i].IsVisible && oldPage != i)
                        {
                            listView[i].IsVisible = false;
                        }
                        if (dots[i].StatusOn && oldPage != i)
                        {
                            dots[i].StatusOn = false;
                        }
                    }

                    int prevPage = newPage > 0 ? newPage - 1 : listLength - 1;
                    int postPage = newPage < listLength - 1 ? newPage + 1 : 0;

                    // The user is looking at slot 2 (or 0), which already shows newPage; slots 0
                    // and 1 (or 2 and 1) are refilled out of sight first so that the jump back to
                    // slot 1 looks the same.
                    if (addPage)
                    {
                        frameImages[0].Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(listMainProductPageIndex[prevPage][0]));
                        frameImages[1].Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(listMainProductPageIndex[newPage][0]));
                        frameLabels[0].Text = listMainProductPageIndex[prevPage][1];
                        frameLabels[1].Text = listMainProductPageIndex[newPage][1];
                    }
                    else
                    {
                        frameImages[2].Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(listMainProductPageIndex[postPage][0]));
                        frameImages[1].Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(listMainProductPageIndex[newPage][0]));
                        frameLabels[2].Text = listMainProductPageIndex[postPage][1];
                        frameLabels[1].Text = listMainProductPageIndex[newPage][1];
                    }

                    // Checks every 100 ms until slot 1's new image has loaded, so that the jump
                    // back does not show an empty frame.
                    await Task.Run(async () =>
                    {
                        while (frameImages[1].IsLoading)
                        {
                            await Task.Delay(100);
                        }
                    });

                    // Holds scrolling during the jump back: always on Apple, always when the
                    // starting category was not 0, and otherwise every time except the first.
                    if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                    {
                        scrollView.DisableTemporaryScroll = true;
                    }
                    else if (initialPosProduct == 0)
                    {
                        if (!firstTimeDisableAnimation)
                        {
                            scrollView.DisableTemporaryScroll = true;
                        }
                    }
                    else
                    {
                        scrollView.DisableTemporaryScroll = true;
                    }

                    firstTimeDisableAnimation = false;
                    // The move below raises its own Scrolled event, which the disableScroll check
                    // swallows.
                    disableScroll = true;
                    scrollView.Position = new Point(1 * screenWidth, 0);
                    // After 300 ms the slot the user just left is given the new neighbour, so that
                    // each side again shows the right category.
                    await Task.Run(async () => { await Task.Delay(300); });

                    if (addPage)
                    {
                        frameImages[2].Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(listMainProductPageIndex[postPage][0]));
                        frameLabels[2].Text = listMainProductPageIndex[postPage][1];
                    }
                    else
                    {
                        frameImages[0].Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(listMainProductPageIndex[prevPage][0]));
                        frameLabels[0].Text = listMainProductPageIndex[prevPage][1];
                    }
                }
            }
            else
            {
                // During a drag all lists are hidden and all dots are off; they come back once the
                // view settles on a slot.
                scrollView.AnimateScroll = true;

                foreach (CustomListView item in listView)
                {
                    if (item != null)
                    {
                        item.VerticalIndicator = 0;
                        item.IsVisible = false;
                    }
                }

                foreach (DotImage dot in dots)
                {
                    dot.StatusOn = false;
                }
            }
        }

        /// <summary>
        /// Does the same as the lambda attached to each dot: lights the tapped dot, makes it the
        /// current page, refills all three slots around it with wrap-around, and shows only its
        /// list.
        /// </summary>
        private void Dot_Tapped(object sender, EventArgs e)
        {
            int listLength = listView.Length;
            DotImage dot = (DotImage)sender;

            foreach (var dotinner in dots)
            {
                if (dotinner.id == dot.id)
                {
                    dotinner.StatusOn = true;
                }
                else
                {
                    dotinner.StatusOn = false;
                }
            }

            int index = dot.id;
            oldPage = index;
            int preIndex = oldPage > 0 ? oldPage - 1 : listLength - 1;
            int postIndex = oldPage < listLength - 1 ? oldPage + 1 : 0;

            frameImages[0].Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(listMainProductPageIndex[preIndex][0]));
            frameImages[1].Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(listMainProductPageIndex[oldPage][0]));
            frameImages[2].Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(listMainProductPageIndex[postIndex][0]));

            frameLabels[0].Text = listMainProductPageIndex[preIndex][1];
            ;
            frameLabels[1].Text = listMainProductPageIndex[oldPage][1];
            ;
            frameLabels[2].Text = listMainProductPageIndex[postIndex][1];
            ;

            foreach (CustomListView item in listView)
            {
                if (item == listView[oldPage])
                {
                    item.IsVisible = true;
                    item.VerticalIndicator = ScrollBarVisibility.Always;
                }
                else
                {
                    item.IsVisible = false;
                }
            }
        }
    }
}

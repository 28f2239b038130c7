/*
 * Shows a help menu built from a CSV file embedded in the assembly, with one list row per data
 * line. Tapping a row does one of two things. On Android, a web entry other than About opens a web
 * address through the platform stream service. Any other row creates a page by reflection from the
 * row's action name and pushes it. The listItemTapped flag blocks further selections until the
 * page reappears or the web call returns, so a quick double tap cannot push two pages.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;

using Xamarin.Forms;
using System.Threading.Tasks;

namespace PritaRo
{
    public class MainHelpPage : CustomContentPage
    {
        /// <summary>
        /// Set on the first accepted selection and cleared in OnAppearing or after an Android web
        /// link is opened; while true, a selection is only cleared.
        /// </summary>
        bool listItemTapped;
        CustomListView ListViewMenu;

        /// <summary>
        /// Clearing SelectedItem inside this handler raises ItemSelected again with a null item,
        /// which the null check below ignores.
        /// </summary>
        public async void ItemSelectedEvent(object sender, SelectedItemChangedEventArgs e)
        {
            if (listItemTapped == true)
            {
                // reset to null selection
                ((CustomListView)sender).SelectedItem = null;
                return;
            }
            else
            {
                if (e.SelectedItem != null)
                {
                    listItemTapped = true;
                    ((CustomListView)sender).SelectedItem = null;        // de-select the element
                    string tappedAction = ((FunctionsList)e.SelectedItem).ActionToPerform;
                    // Parameter is a '*'-separated string with empty pieces dropped, so "A**B*"
                    // becomes ["A", "B"]; the same array drives the About test and becomes the
                    // page constructor's arguments.
                    string[] parametersList = ((FunctionsList)e.SelectedItem).Parameter.Split('*').Where(param => param != "").ToArray();  // split the parameters string

                    // An About entry stays in the app even when its action names GenericWebPage.
                    bool isAbout = parametersList.Length != 0 && parametersList[0] == "About";

                    // On Android, web entries are opened through the platform service with the
                    // second parameter as the address, instead of pushing a page.
                    if (tappedAction.Contains("GenericWebPage") && DeviceUtility.DeviceFamily == DeviceFamily.Android && isAbout == false)
                    {
                        // Runs off the UI thread; the flag is cleared once the call returns,
                        // because this page does not disappear and reappear to reset it in
                        // OnAppearing.
                        await System.Threading.Tasks.Task.Run(() =>
                        {
                            var streamService = DependencyService.Get<IStreamService>();
                            streamService.OpenUrl(parametersList[1]);
                        });
                        listItemTapped = false;
                    }
                    else
                    {
                        if (CheckIfAlreadyTapped() == true)
                        {
                            return;
                        }
                        // The action text must name a Page type in the PritaRo namespace with a
                        // constructor that accepts the parameter strings; otherwise Type.GetType
                        // returns null and creating the instance throws.
                        await Navigation.PushAsync((Page)Activator.CreateInstance(Type.GetType("PritaRo." + tappedAction), parametersList), true);
                    }
                }
            }
        }

        public MainHelpPage(double screenSize, double screenWidth)
        {
            Assembly assembly = typeof(MainUtilityPage).GetTypeInfo().Assembly;
            string originalText = "";

            Stream stream = null;
            // Android reads one menu file and every other device family reads another; both use
            // the same column layout.
            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                stream = assembly.GetManifestResourceStream("PritaRo.DataFiles.HelpPage.MenuAndroid.csv");
            }
            else
            {
                stream = assembly.GetManifestResourceStream("PritaRo.DataFiles.HelpPage.MenuApple.csv");
            }

            using (var reader = new System.IO.StreamReader(stream))
            {
                originalText = reader.ReadToEnd();
            }
            // The first line is a header and is skipped. Rows are split on the running platform's
            // newline sequence and then on commas, so no field may contain a comma. Each row needs
            // at least four columns: the third is an image name resolved to a full path, and a
            // fifth column is optional and defaults to empty.
            FunctionsList[] FunctionsListArray = originalText.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.None).Skip(1)
                                                             .Select(line => new { element = line.Split(',') })
                                                             .Select(a => new FunctionsList(a.element[0], a.element[1], ImagesUtility.GetImageFullPath(a.element[2]), a.element[3], a.element.Length>4 ? a.element[4]: ""))
                                                             .ToArray();
            Title = "Help";
            var factory = new MainPageListTemplate();
            ListViewMenu = factory.GetListView();
            ListViewMenu.ItemsSource = FunctionsListArray;
            ListViewMenu.HorizontalOptions = LayoutOptions.FillAndExpand;
            ListViewMenu.VerticalOptions = LayoutOptions.FillAndExpand;
            ListViewMenu.ItemSelected += ItemSelectedEvent;
            ListViewMenu.Scale = 0.9;

            var image = new Xamarin.Forms.Image
            {
                Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("guru_title.png")),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            // The title image starts at proportional x 0.2 and fills the remaining 0.8 of the
            // width at full height.
            AbsoluteLayout HeaderLayout = new AbsoluteLayout
            {
                Children = { { image, new Rectangle(0.2, 0, 0.8, 1), AbsoluteLayoutFlags.All } }
            };
            HeaderLayout.BackgroundColor = Color.FromRgb(172, 202, 226);

            var grid = new Grid();
            // Five fixed rows of 15, 5, 45, 30 and 5 units; the header goes in row 0 and the list
            // in rows 2 and 3.
            grid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(15, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(5, GridUnitType.Absolute) }
            };

            // if device is iPhone X need to translate down due to notch
            var deviceInfoService = DependencyService.Get<IDeviceInfoService>();
            if (deviceInfoService.IsIphoneX() == true)
            {
                // Only the top margin grows, by 15 units, which pushes the whole grid down.
                grid.Margin = new Thickness(grid.Margin.Left, grid.Margin.Top + 15, grid.Margin.Right, grid.Margin.Bottom);
            }

            grid.Children.Add(HeaderLayout, 0, 0);
            // The arguments are left, right, top and bottom: column 0, rows 2 up to but not
            // including 4.
            grid.Children.Add(ListViewMenu, 0, 1, 2, 4);

            this.Content = grid;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Re-enables taps when the user comes back from a page pushed by ItemSelectedEvent.
            listItemTapped = false;
            ListViewMenu.VerticalIndicator = ScrollBarVisibility.Always;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}

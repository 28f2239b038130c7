/*
 * Builds the Utilities screen from an embedded CSV menu and opens a page by reflection when a row
 * is tapped. The constructor turns each data line into a FunctionsList row and lays out a title
 * banner above the list. ItemSelectedEvent maps the tapped row's action to a page type and pushes
 * that page. After the first tap, listItemTapped blocks further taps until OnAppearing clears it
 * when this page shows again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Plugin.Messaging;

namespace PritaRo
{
	public class MainUtilityPage : CustomContentPage
	{
        bool listItemTapped = false;
        CustomListView ListViewMenu;

		public async void ItemSelectedEvent(object sender, SelectedItemChangedEventArgs e)
        {
            if (listItemTapped)
            {
                ((ListView)sender).SelectedItem = null;
                return;
            }

            // Clearing SelectedItem raises ItemSelected again with a null item, which this check
            // turns away.
            if (e.SelectedItem != null)
			{
                listItemTapped = true;

                // deselect immediately
				((ListView)sender).SelectedItem = null;

			    string complexAction = ((FunctionsList)e.SelectedItem).ActionToPerform;
                // Parameters are split on '*' and "null" pieces are dropped: the default "null"
                // gives an empty array, so the page's parameterless constructor is used, while
                // "A*B" passes two strings.
                string[] parameters = ((FunctionsList)e.SelectedItem).Parameter.Split('*').Where(param => param != "null").ToArray();

                // When CheckIfAlreadyTapped returns true the push is skipped, and listItemTapped
                // stays set until OnAppearing.
                if (CheckIfAlreadyTapped())
                {
                    return;
                }

				// The action name must match a page class in the PritaRo namespace with a
				// constructor taking these strings as arguments; otherwise creating the page
				// throws.
				await Navigation.PushAsync((Page)Activator.CreateInstance(
                    Type.GetType("PritaRo." + complexAction), parameters), true);
			}
		}

		public MainUtilityPage(double screenSize, double screenWidth)
		{
            Assembly assembly = typeof(MainUtilityPage).GetTypeInfo().Assembly;
			string tester = "";
			using (StreamReader sr = new StreamReader(assembly.GetManifestResourceStream("PritaRo.DataFiles.UtilitiesPage.Menu.csv")))
			{
				tester = sr.ReadToEnd();
			}
			// The first line is a header and is skipped; every other line is split on each comma,
			// so no field may contain one. The columns are name, details, image file, action and
			// an optional parameter, which becomes "null" when absent.
			FunctionsList[] getParameters =
				tester.Split(new[] { System.Environment.NewLine }, StringSplitOptions.None)
				      .Skip(1)
				      .Select(line => new { element = line, subElement = line.Split(',') })
				      .Select(a => new FunctionsList(a.subElement[0], a.subElement[1], ImagesUtility.GetImageFullPath(a.subElement[2]),
				                                     a.subElement[3], a.subElement.Length > 4 ? a.subElement[4] : "null")).ToArray();

            Title = "Utilities";
			MainPageListTemplate mainListBuilder = new MainPageListTemplate();
			ListViewMenu = mainListBuilder.GetListView();
			ListViewMenu.ItemsSource = getParameters;
            ListViewMenu.HorizontalOptions = LayoutOptions.FillAndExpand;
            ListViewMenu.VerticalOptions = LayoutOptions.FillAndExpand;
			ListViewMenu.ItemSelected += ItemSelectedEvent;

            ListViewMenu.Scale = 0.9;

			Image titleImage = new Image();
			titleImage.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("guru_title.png"));
			titleImage.HorizontalOptions = LayoutOptions.FillAndExpand;
			titleImage.VerticalOptions = LayoutOptions.FillAndExpand;
			titleImage.BackgroundColor = Color.Transparent;

			AbsoluteLayout imageLayout = new AbsoluteLayout();
			// Proportional box: width .8 leaves .2 of the width free, and x .2 puts the image's
			// left edge at 0.2 × 0.2 = 0.04 of the layout width.
			imageLayout.Children.Add(titleImage, new Xamarin.Forms.Rectangle(.2, 0, .8, 1), AbsoluteLayoutFlags.All);
            imageLayout.BackgroundColor = Color.FromRgb(0xAC, 0xCA, 0xE2);

            Grid grid = new Grid();
            RowDefinitionCollection gridRows = new RowDefinitionCollection();

            RowDefinition topGrid = new RowDefinition();
            RowDefinition topSpace = new RowDefinition();
            RowDefinition imageGrid = new RowDefinition();
            RowDefinition bottomSpace = new RowDefinition();
            RowDefinition listGrid = new RowDefinition();

            // The star heights total 100, so the rows take 15%, 5%, 45%, 30% and 5% of the height.
            topGrid.Height = new Xamarin.Forms.GridLength(15, Xamarin.Forms.GridUnitType.Star);
            topSpace.Height = new Xamarin.Forms.GridLength(5, Xamarin.Forms.GridUnitType.Star);
            imageGrid.Height = new Xamarin.Forms.GridLength(45, Xamarin.Forms.GridUnitType.Star);
            bottomSpace.Height = new Xamarin.Forms.GridLength(30, Xamarin.Forms.GridUnitType.Star);
            listGrid.Height = new Xamarin.Forms.GridLength(5, Xamarin.Forms.GridUnitType.Star);

            gridRows.Add(topGrid);
            gridRows.Add(topSpace);
            gridRows.Add(imageGrid);
            gridRows.Add(bottomSpace);
            gridRows.Add(listGrid);

            grid.RowDefinitions = gridRows;

            if (DependencyService.Get<IDeviceInfoService>().IsIphoneX())
            {
                grid.Margin = new Thickness(grid.Margin.Left, grid.Margin.Top + 15, grid.Margin.Right, grid.Margin.Bottom);
            }

            grid.Children.Add(imageLayout, 0, 0);
            // The list spans rows 2 and 3 (the bottom bound 4 is exclusive), which is 75% of the
            // height; rows 1 and 4 stay empty as spacing.
            grid.Children.Add(ListViewMenu, 0, 1, 2, 4);
            Content = grid;         
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            listItemTapped = false;
            ListViewMenu.VerticalIndicator = ScrollBarVisibility.Always;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
	}
}

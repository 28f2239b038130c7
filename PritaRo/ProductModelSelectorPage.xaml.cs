/*
 * Drives a two-step product picker. The same page is first shown with ProductTypeSelection.Family,
 * listing the keys of the category's App family map. It is then pushed again with Model, listing
 * that family's entries. The constructor fills productList with ProductClass rows and sizes the
 * box and list by category and device, and ViewCell_Tapped highlights the tapped row. On the
 * button, a family choice pushes a new page in Model mode, while a model choice copies the
 * selected row into the shared App.SelectedProductType and pops back to the root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class ProductModelSelectorPage : CustomContentPage
    {
        /// <summary>
        /// Rows bound as ProductModelList's ItemsSource. They are filled only in the constructor
        /// and follow the order of the map's keys or model list.
        /// </summary>
        List<ProductClass> productList = new List<ProductClass>();
        ProductCategory productType;
        /// <summary>
        /// Family key used to look up models. It is empty on the family step and is set from the
        /// chosen row just before the model page is pushed.
        /// </summary>
        string productFamily = "";

        /// <summary>
        /// In Model mode, family is used as the key into the category's family map, so it must name
        /// a family that the map holds.
        /// </summary>
        public ProductModelSelectorPage(string title, ProductCategory productType, ProductTypeSelection typeSelection, string imageFileName, string family = "")
        {
            InitializeComponent();
            Title = title;
            this.productType = productType;
            this.typeSelection = typeSelection;
            this.productFamily = family;

            ProductImage.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath(imageFileName));

            // Sets the default heading for the step. The Software branch below replaces the Model
            // heading with the application wording.
            if (typeSelection == ProductTypeSelection.Family)
            {
                ModelTitle.Text = "Select a family";
            }
            else if (typeSelection == ProductTypeSelection.Model)
            {
                ModelTitle.Text = "Select a model";
            }

            // Each category sets its own box and list sizes before filling rows. Recorder keeps
            // the sizes from the XAML.
            if (productType == ProductCategory.Software)
            {
                if (typeSelection == ProductTypeSelection.Model)
                {
                    ModelTitle.Text = "Select an application";
                }

                // Here the list is 10 smaller than its framing box in each dimension (220/210,
                // 330/320).
                ProductModelBoxView.HeightRequest = 220;
                ProductModelBoxView.WidthRequest = 330;

                ProductModelList.HeightRequest = 210;
                ProductModelList.WidthRequest = 320;

                if (typeSelection == ProductTypeSelection.Family)
                {
                    foreach (string familyName in App.SoftwareFamilyMap.Keys)
                    {
                        // Family rows carry only the family name, with empty model, tag and link,
                        // so only the family is flagged for display.
                        productList.Add(new ProductClass(familyName, "", "", "", typeSelection));
                    }
                }
                else if (typeSelection == ProductTypeSelection.Model)
                {
                    List<App.ProductType> modelList = App.SoftwareFamilyMap[productFamily];

                    foreach (App.ProductType model in modelList)
                    {
                        productList.Add(new ProductClass(productFamily, model.model, model.tagId, model.webLink, typeSelection));
                    }

                    // A software family with more than five applications gets a taller box and
                    // list. For example, 6 apps give 320/310 instead of 220/210.
                    if (modelList.Count > 5)
                    {
                        ProductModelBoxView.HeightRequest = 320;

                        ProductModelList.HeightRequest = 310;
                    }
                }
            }
            else if (productType == ProductCategory.Recorder)
            {
                if (typeSelection == ProductTypeSelection.Family)
                {
                    foreach (string familyName in App.RecorderFamilyMap.Keys)
                    {
                        productList.Add(new ProductClass(familyName, "", "", "", typeSelection));
                    }
                }
                else if (typeSelection == ProductTypeSelection.Model)
                {
                    foreach (App.ProductType model in App.RecorderFamilyMap[productFamily])
                    {
                        // Recorder entries whose model is "6700" are left out of this list, so
                        // they can't be picked by hand.
                        if (model.model == "6700")
                        {
                            continue;
                        }
                        productList.Add(new ProductClass(productFamily, model.model, model.tagId, model.webLink, typeSelection));
                    }
                }
            }
            else if (productType == ProductCategory.Camera)
            {
                ProductModelBoxView.HeightRequest = 290;
                ProductModelBoxView.WidthRequest = 330;

                ProductModelList.HeightRequest = 280;
                ProductModelList.WidthRequest = 320;

                if (typeSelection == ProductTypeSelection.Family)
                {
                    foreach (string familyName in App.CameraFamilyMap.Keys)
                    {
                        productList.Add(new ProductClass(familyName, "", "", "", typeSelection));
                    }
                }
                else if (typeSelection == ProductTypeSelection.Model)
                {
                    foreach (App.ProductType model in App.CameraFamilyMap[productFamily])
                    {
                        productList.Add(new ProductClass(productFamily, model.model, model.tagId, model.webLink, typeSelection));
                    }
                }
            }

            ProductModelList.ItemsSource = productList;
            // Keeps the scroll bar visible so a long list reads as scrollable. Rows are fixed
            // height because HasUnevenRows is false.
            ProductModelList.VerticalIndicator = ScrollBarVisibility.Always;
            ProductModelList.HasUnevenRows = false;
            ProductModelList.ItemSelected += ProductModelList_ItemSelected;

            // The Android tablet branch overwrites the category sizes set above, the Android phone
            // branch only shrinks fonts and sets margins, and Apple only adjusts the title margin.
            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                if (DependencyService.Get<IDeviceInfoService>().IsTablet())
                {
                    // Fonts are scaled from the XAML value. Each navigation step builds a new
                    // page, so the factor is applied once per page.
                    ModelTitle.FontSize *= 1.3;
                    SelectProductButton.FontSize *= 1.3;
                    SelectProductButton.WidthRequest = 90;
                    ProductImage.WidthRequest = 150;
                    ProductImage.HeightRequest = 150;

                    if (productType == ProductCategory.Software)
                    {
                        ProductModelBoxView.HeightRequest = 230;
                        ProductModelBoxView.WidthRequest = 430;

                        ProductModelList.HeightRequest = 220;
                        ProductModelList.WidthRequest = 420;

                        // Repeats the more-than-five rule because the tablet sizes just set would
                        // otherwise replace it. Here productList.Count equals the number of
                        // applications in the family.
                        if ((productList.Count > 5) && (typeSelection == ProductTypeSelection.Model))
                        {
                            ProductModelBoxView.HeightRequest = 320;

                            ProductModelList.HeightRequest = 310;
                        }
                    }
                    else if (productType == ProductCategory.Camera)
                    {
                        ProductModelBoxView.HeightRequest = 500;
                        ProductModelBoxView.WidthRequest = 440;

                        ProductModelList.HeightRequest = 490;
                        ProductModelList.WidthRequest = 430;
                    }
                    else
                    {
                        ProductModelBoxView.HeightRequest = 500;
                        ProductModelBoxView.WidthRequest = 300;

                        ProductModelList.HeightRequest = 480;
                        ProductModelList.WidthRequest = 280;
                    }

                    // The negative top margin lifts the image into the space above it.
                    ProductImage.Margin = new Thickness(0, -20, 10, 10);
                }
                else
                {
                    ModelTitle.FontSize *= 0.8;
                    SelectProductButton.FontSize *= 0.8;
                    ModelTitle.Margin = new Thickness(0, 0, 10, 0);
                    ProductImage.Margin = new Thickness(0, -15, 10, 10);
                }
            }
            else if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
            {
                ModelTitle.Margin = new Thickness(0, 0, 10, 0);
            }
        }

        void ProductModelList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            firstTimeAppearing = false;
        }

        /// <summary>
        /// Gives single-row highlighting. The previously tapped cell is reset to transparent, the
        /// tapped cell is coloured and remembered, so only one row is highlighted at a time.
        /// </summary>
        private void ViewCell_Tapped(object sender, System.EventArgs e)
        {
            if (lastSelectedCell != null && lastSelectedCell.View != null)
            {
                lastSelectedCell.View.BackgroundColor = Color.Transparent;
            }

            if (sender is ViewCell)
            {
                (sender as ViewCell).View.BackgroundColor = Color.LightSteelBlue;
                lastSelectedCell = sender as ViewCell;
            }
        }

        /// <summary>
        /// Last highlighted cell. It stays null until the first tap, which the null check in
        /// ViewCell_Tapped relies on.
        /// </summary>
        ViewCell lastSelectedCell = null;

        ProductTypeSelection typeSelection;

        public enum ProductTypeSelection
        {
            Family, Model
        }

        /// <summary>
        /// One row of the list. notLast and notFirst are always set to 1 here, and exactly one of
        /// displayFamily and displayModel is true, chosen by typeSelection.
        /// </summary>
        public class ProductClass
        {
            public int notLast { get; set; }
            public int notFirst { get; set; }
            public string productModel { get; set; }
            public string productFamily { get; set; }
            public string productTagId { get; set; }
            public string productWebLink { get; set; }
            public Thickness listItemPadding { get; set; }
            public LayoutOptions listItemVerticalOptions { get; set; }
            public bool displayFamily { get; set; }
            public bool displayModel { get; set; }

            public ProductClass(string family, string model, string tagId, string webLink, ProductTypeSelection typeSelection)
            {
                notLast = 1;
                notFirst = 1;
                productFamily = family;
                productModel = model;
                productTagId = tagId;
                // A null web link is stored as an empty string. The tag id is stored as given,
                // even if null.
                if (webLink != null)
                {
                    productWebLink = webLink;
                }
                else
                {
                    productWebLink = "";
                }

                if (typeSelection == ProductTypeSelection.Family)
                {
                    displayFamily = true;
                    displayModel = false;
                }
                else if (typeSelection == ProductTypeSelection.Model)
                {
                    displayModel = true;
                    displayFamily = false;
                }

                // Apple rows get no padding and CenterAndExpand. Every other platform gets 10
                // units of top padding and Fill.
                if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                {
                    listItemPadding = new Thickness(0, 0, 0, 0);
                    listItemVerticalOptions = LayoutOptions.CenterAndExpand;
                }
                else
                {
                    listItemPadding = new Thickness(0, 10, 0, 0);
                    listItemVerticalOptions = LayoutOptions.Fill;
                }
            }
        }

        bool firstTimeAppearing = true;

        /// <summary>
        /// Acts only on the model step; on the family step nothing is written. It copies the
        /// selected row into App.SelectedProductType. Camera family is always the fixed "All IP
        /// Cameras" string, the same value ProductSelectionPage writes for scanned cameras. The
        /// type is set only for the three handled categories, so any other category leaves the
        /// previous type in place.
        /// </summary>
        void UpdateSelectedProduct()
        {
            if (ProductModelList.SelectedItem != null)
            {
                if (typeSelection == ProductTypeSelection.Model)
                {
                    App.SelectedProductType.model = (ProductModelList.SelectedItem as ProductClass).productModel;
                    if (productType == ProductCategory.Camera)
                    {
                        App.SelectedProductType.family = "All IP Cameras";
                    }
                    else
                    {
                        App.SelectedProductType.family = (ProductModelList.SelectedItem as ProductClass).productFamily;
                    }
                    if (productType == ProductCategory.Recorder)
                    {
                        App.SelectedProductType.type = ProductCategory.Recorder;
                    }
                    else if (productType == ProductCategory.Camera)
                    {
                        App.SelectedProductType.type = ProductCategory.Camera;
                    }
                    else if (productType == ProductCategory.Software)
                    {
                        App.SelectedProductType.type = ProductCategory.Software;
                    }
                    App.SelectedProductType.tagId = (ProductModelList.SelectedItem as ProductClass).productTagId;
                    App.SelectedProductType.webLink = (ProductModelList.SelectedItem as ProductClass).productWebLink;
                }
            }
        }

        /// <summary>
        /// Requires a selection. UpdateSelectedProduct runs before any navigation, so the shared
        /// selection is already written when the root page reappears.
        /// </summary>
        async private void SelectProductButton_Clicked(object sender, EventArgs e)
        {
            if (ProductModelList.SelectedItem != null)
            {
                UpdateSelectedProduct();

                if (typeSelection == ProductTypeSelection.Model)
                {
                    // Pops to the root, removing both the family page and the model page from the
                    // stack.
                    await Navigation.PopToRootAsync();
                }
                else if (typeSelection == ProductTypeSelection.Family)
                {
                    // Takes the family from the chosen row and passes it to a new page in Model
                    // mode, with a title and image fixed per category.
                    productFamily = (ProductModelList.SelectedItem as ProductClass).productFamily;
                    if (productType == ProductCategory.Camera)
                    {
                        await Navigation.PushAsync(new ProductModelSelectorPage("Cameras", ProductCategory.Camera, ProductTypeSelection.Model, "dome.png", productFamily));
                    }
                    else if (productType == ProductCategory.Recorder)
                    {
                        await Navigation.PushAsync(new ProductModelSelectorPage("Recorders", ProductCategory.Recorder, ProductTypeSelection.Model, "img8000.png", productFamily));
                    }
                    else if (productType == ProductCategory.Software)
                    {
                        await Navigation.PushAsync(new ProductModelSelectorPage("Software", ProductCategory.Software, ProductTypeSelection.Model, "command_new.png", productFamily));
                    }
                }
            }
            else
            {
                // Builds the noun for the warning from the step and category. For example, the
                // Software model step gives "Please select an application from the list". The
                // leading and trailing spaces join it to the fixed text.
                string itemType = " an item ";
                if (typeSelection == ProductTypeSelection.Model)
                {
                    if (productType == ProductCategory.Software)
                    {
                        itemType = " an application ";
                    }
                    else
                    {
                        itemType = " a product model ";
                    }
                }
                else if (typeSelection == ProductTypeSelection.Family)
                {
                    itemType = " a product family ";
                }

                await DisplayAlert("Select product Warning", "Please select" + itemType + "from the list", "OK");
            }
        }
    }
}

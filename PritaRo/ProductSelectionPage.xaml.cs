/*
 * Identifies a product from a serial number, either scanned as a code or typed into
 * SerialNumberEntry, or lets the user open ProductSelectorPage to choose by hand. Both serial
 * paths check the value with VerifyDataUtility.VerifySerial, then call GetProductType.
 * GetProductType queries a warranty web service off the UI thread, reads the JSON reply and maps
 * the part number or product line to an entry of App.ProductCameraMap or App.ProductRecorderMap.
 * The result goes into the shared App.SelectedProductType, and the page pops only when that lookup
 * succeeds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class ProductSelectionPage : CustomContentPage
    {
        public ProductSelectionPage()
        {
            InitializeComponent();

            // Android tablets enlarge the labels and buttons by 1.3 and widen two buttons to 90.
            // Android phones shrink the labels to 0.7 and the buttons to 0.8. Other platforms keep
            // the XAML sizes.
            if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                if (DependencyService.Get<IDeviceInfoService>().IsTablet())
                {
                    ProductSelectionTitle.FontSize = ProductSelectionTitle.FontSize * 1.3;
                    ScanTitle.FontSize *= 1.3;
                    ScanCodeButton.FontSize *= 1.3;
                    SerialNumberLabel.FontSize *= 1.3;
                    SerialNumberOKButton.FontSize *= 1.3;
                    ProductSelectorTitle.FontSize *= 1.3;
                    ProductSelectorButton.FontSize *= 1.3;

                    ScanCodeButton.WidthRequest = 90;
                    SerialNumberOKButton.WidthRequest = 90;
                }
                else
                {
                    ProductSelectionTitle.FontSize = ProductSelectionTitle.FontSize * 0.7;
                    ScanTitle.FontSize *= 0.7;
                    SerialNumberLabel.FontSize *= 0.7;
                    ProductSelectorTitle.FontSize *= 0.7;

                    // Font size of buttons normally shows at Default, don't know why.
                    ScanCodeButton.FontSize *= 0.8;
                    SerialNumberOKButton.FontSize *= 0.8;
                    ProductSelectorButton.FontSize *= 0.8;
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        bool firstTimeAppearing = true;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // On every appearance the entry takes the label's current rendered width and is
            // cleared, so returning to the page shows an empty field.
            SerialNumberEntry.WidthRequest = SerialNumberLabel.Width;
            SerialNumberEntry.Text = "";

            firstTimeAppearing = false;
        }

        async void ProdutcSelector_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new ProductSelectorPage());
        }

        async void ScanCodeButton_Clicked(object sender, System.EventArgs e)
        {
            // The camera permission must be granted before scanning. If it is refused, the handler
            // returns with no message.
            if (await RequestPermissionClass.RequestPermission(new PermissionType[] { PermissionType.camera }, this) == false)
            {
                return;
            }

            string value = "";
            try
            {
                // Any scanner exception becomes an empty value, which then goes through the same
                // VerifySerial check as a real scan.
                value = await DependencyService.Get<IQRCodeScanService>().ScanAsync();
            }
            catch (Exception)
            {
                value = "";
            }

            if (VerifyDataUtility.VerifySerial(value) == true)
            {
                // The scanned value is written into the entry because GetProductType reads the
                // serial from SerialNumberEntry.Text.
                SerialNumberEntry.Text = value;
                // GetProductType returns true on error, so the page pops only after a successful
                // lookup.
                if (await GetProductType() == false)
                {
                    await Navigation.PopAsync();
                }
            }
            else
            {
                await DisplayAlert("Serial Number Error", "The scan was not able to retreive a valid Serial number. Please retry", "OK");
            }
        }

        async void SerialNumberOKButton_Clicked(object sender, System.EventArgs e)
        {
            // Only this check upper-cases the text. GetProductType sends the entry text as it was
            // typed.
            if (VerifyDataUtility.VerifySerial(SerialNumberEntry.Text.ToUpper()) == false)
            {
                await DisplayAlert("Serial Number Error", "The Serial number is not correct. Please retry", "OK");
            }
            else
            {
                if (await GetProductType() == false)
                {
                    await Navigation.PopAsync();
                }
            }
        }

        /// <summary>
        /// Returns true when any step fails: the request, the parse, a "not found" status or a
        /// missing map entry. Returns false once App.SelectedProductType has been filled. A loading
        /// overlay is shown while the request runs.
        /// </summary>
        async Task<bool> GetProductType()
        {
            bool errorFound = false;
            string productDescription = "";
            string productLine = "";
            string productPartNumber = "";

            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Please wait...");

            // The request and JSON parse run on a background task. errorFound and the three
            // product strings are captured by the closure and read after the await.
            await Task.Run(() =>
            {
                string url = "https://webservices.example/api/v1/warranty/" + SerialNumberEntry.Text;
                string httpResponse = "";
                try
                {
                    // A null result leaves httpResponse empty. Deserializing that gives null, so
                    // the status access below throws and the catch marks an error.
                    object result = DependencyService.Get<IStreamService>().HttpGet(url, "", "", "", "", 15000);
                    if (result != null)
                    {
                        httpResponse = (string)result;

                        Console.WriteLine("Warranty response:" + httpResponse);
                    }
                }
                catch (Exception)
                {
                    errorFound = true;
                    httpResponse = "";
                }

                if (errorFound == false)
                {
                    try
                    {
                        JsonClasses.WarrantyInfo responseJson = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonClasses.WarrantyInfo>(httpResponse);
                        // A status description containing "not found" counts as an error.
                        // Otherwise the description, line and part number are copied out of info.
                        if (responseJson.status.description.Contains("not found") == true)
                        {
                            errorFound = true;
                        }
                        else
                        {
                            productDescription = responseJson.info.productDesc;
                            productLine = responseJson.info.productLine;
                            productPartNumber = responseJson.info.product;
                            Console.WriteLine("After deserialize ..Warranty response");
                        }
                    }
                    catch (Exception)
                    {
                        errorFound = true;
                    }
                }
            });

            // The overlay is hidden after the task ends on either path, because the task catches
            // its own exceptions.
            Acr.UserDialogs.UserDialogs.Instance.HideLoading();

            if (errorFound == true)
            {
                await DisplayAlert("Serial Number Not Found", "The serial number for this device could not be found. Please retry", "OK");
            }
            else
            {
                // The product line is split on ';'. For example, "A;B" gives ["A","B"], and "B"
                // becomes the recorder map key.
                string[] subString = productLine.Split(';');

                if (subString.Count() >= 2)
                {
                    // A description starting with "CAM" is looked up in the camera map by part
                    // number. Any other description is looked up in the recorder map by the second
                    // product-line field.
                    if (productDescription.StartsWith("CAM") == true)
                    {
                        if (App.ProductCameraMap.ContainsKey(productPartNumber) == true)
                        {
                            App.ProductType productType = App.ProductCameraMap[productPartNumber];

                            App.SelectedProductType.family = "All IP Cameras";
                            App.SelectedProductType.model = productType.model;
                            App.SelectedProductType.tagId = productType.tagId;
                            App.SelectedProductType.webLink = productType.webLink;
                            App.SelectedProductType.type = ProductCategory.Camera;
                        }
                        else
                        {
                            await DisplayAlert("Camera Not Found", "Guru could not find the selected model in the list of supported model. Try to use the product Selector to select a model.", "OK");
                            errorFound = true;
                        }
                    }
                    else
                    {
                        if (App.ProductRecorderMap.ContainsKey(subString[1]) == true)
                        {
                            App.ProductType productType = App.ProductRecorderMap[subString[1]];

                            // For the key "6700", the description is searched for a more specific
                            // id in the order 6704, 6708, 6716, 6732, and the first match is used.
                            // The generic entry is kept if that id is not in the map. For example,
                            // a description containing "6716" selects the "6716" entry.
                            if (subString[1] == "6700")
                            {
                                string id = "6700";
                                if (productDescription.Contains("6704") == true)
                                {
                                    id = "6704";
                                }
                                else if (productDescription.Contains("6708") == true)
                                {
                                    id = "6708";
                                }
                                else if (productDescription.Contains("6716") == true)
                                {
                                    id = "6716";
                                }
                                else if (productDescription.Contains("6732") == true)
                                {
                                    id = "6732";
                                }

                                if (App.ProductRecorderMap.ContainsKey(id) == true)
                                {
                                    productType = App.ProductRecorderMap[id];
                                }
                            }

                            App.SelectedProductType.family = productType.family;
                            App.SelectedProductType.model = productType.model;
                            App.SelectedProductType.tagId = productType.tagId;
                            App.SelectedProductType.webLink = productType.webLink;
                            App.SelectedProductType.type = ProductCategory.Recorder;
                        }
                        else
                        {
                            await DisplayAlert("Recorder Not Found", "Guru could not find the selected model in the list of supported model. Try to use the product Selector to select a model.", "OK");
                            errorFound = true;
                        }
                    }
                }
                else
                {
                    // A product line without ';' is stored whole as both family and model, with
                    // type None, and counts as success. tagId and webLink keep their earlier
                    // values.
                    App.SelectedProductType.family = subString[0];
                    App.SelectedProductType.model = subString[0];
                    App.SelectedProductType.type = ProductCategory.None;
                }
            }

            return errorFound;
        }
    }
}

/*
 * Sets up the Xamarin.Forms application: the constructor loads an embedded troubleshooting XML
 * into a shared handler and starts filling product lookup tables from JSON. It then initializes
 * the database and shows a first animation page, keeping a prepared home page aside in
 * savedMainPage. Product data comes from Products.json in local application data when that file
 * has usable content, and otherwise from a copy embedded in the assembly. Parsed records fill
 * static part-number and family maps that other pages read. On an Android resume, targetUri and
 * targetType are used to revoke access and pop a PDF page, and are then cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;
using System.Threading.Tasks;
using Acr.UserDialogs;
using System.Reflection;

namespace PritaRo
{
    public class App : Application
    {
        /// <summary>
        /// Loading dialog shown during the fixed delay in OnResume and hidden once that delay ends.
        /// </summary>
        private IProgressDialog activityIndicator;

        public static string provisioningUser = "";
        public static string provisioningPass = "";
        public static string provisioningHttpsPort = "";

        public static string currentWifiConnectionName = "";
        public static string lastWifiConnectionName = "";
        /// <summary>
        /// Set in the constructor to the navigation page that holds the first animation page, not
        /// to the home page.
        /// </summary>
        public static object MainMDPageRef = null;
        /// <summary>
        /// The RootPage that wraps the home navigation page; OnResume checks the top of its Detail
        /// navigation stack for a PDFPage.
        /// </summary>
        public static Page savedMainPage = null;

        /// <summary>
        /// Set only by LoadTroubleshootingXML and stays null when the embedded resource cannot be
        /// read or parsed.
        /// </summary>
        public static MainXMLHandler troubleshootingHandler = null;

        /// <summary>
        /// OnResume treats a non-null targetUri together with a non-empty targetType as pending
        /// work, then resets both on Android.
        /// </summary>
        public static object targetUri = null;
        public static string targetType = "";

        public static App thisApp = null;

        public static bool animationActivated = true;

        /// <summary>
        /// The constructor reads this and DeviceScreenSize once and passes them to MainHomePage, so
        /// they must be assigned before App is constructed to have any effect.
        /// </summary>
        public static int DeviceScreenWidth = 0;
        public static int DeviceScreenSize = 0;

        public static string AppearanceStyle = "Dark";

        public static bool SafeMargin = false;

        // Products Text
        public class product_folder
        {
            /// <summary>
            /// Becomes the family key; records whose TagSeries or TagModel is an empty string are
            /// skipped by LoadProductFile.
            /// </summary>
            public string TagSeries { get; set; }
            public string TagModel { get; set; }
            public string TagID { get; set; }
            /// <summary>
            /// Comma-separated part numbers, used only for Cameras_Encoders records.
            /// </summary>
            public string CameraPart { get; set; }
            /// <summary>
            /// Comma-separated part numbers, used only for Recorders records.
            /// </summary>
            public string AgileModelNumbers { get; set; }
            public string WebLink { get; set; }
        }

        /// <summary>
        /// Shape of the product JSON; LoadProductFile treats the load as failed if any of the three
        /// arrays is missing.
        /// </summary>
        public class product_folders_list
        {
            public product_folder[] Cameras_Encoders { get; set; }
            public product_folder[] Recorders { get; set; }
            public product_folder[] VideoManagementSoftware { get; set; }
        }

        /// <summary>
        /// Reads the embedded XML synchronously and hands its whole text to MainXMLHandler; any
        /// exception is swallowed, leaving troubleshootingHandler as it was.
        /// </summary>
        void LoadTroubleshootingXML()
        {
            // GetManifestResourceStream returns null for an unknown name, which makes the
            // StreamReader below throw inside the try.
            Stream stream = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream("PritaRo.DataFiles.Troubleshooting.result.xml");
           
            try
            {
                using (var reader = new StreamReader(stream))
                {
                    troubleshootingHandler = new MainXMLHandler(reader.ReadToEnd());
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// In-memory product entry; one instance is shared by the part-number map and the family
        /// map it is added to.
        /// </summary>
        public class ProductType
        {
            public string model { get; set; }
            public string family { get; set; }
            public ProductCategory type { get; set; }
            public string tagId { get; set; }
            public string partNumber { get; set; }

            public string databaseModel { get; set; }
            public string webLink { get; set; }

            /// <summary>
            /// Serializes to "type;family;model;tagId;webLink", for example "Camera;S1;M2;7;". A
            /// null webLink is permanently replaced by "" on this instance. A value that contains
            /// ';' would shift the fields when read back by SetProductLine.
            /// </summary>
            public string GetProductLine()
            {
                if (webLink == null)
                    webLink = "";
                return type.ToString() + ";" + family + ";" + model + ";" + tagId + ";" + webLink;
            }

            /// <summary>
            /// Reverse of GetProductLine, filling fields by position, and only for positions that
            /// exist. For example, "Recorder;R5" sets type and family but leaves model, tagId and
            /// webLink unchanged. An unrecognised first token leaves type unchanged.
            /// </summary>
            public void SetProductLine(string productLine)
            {
                string[] tmp = productLine.Split(';');

                if (tmp.Count() > 0)
                {
                    // Matches the enum member names exactly, so the match is case-sensitive.
                    if (tmp[0] == ProductCategory.None.ToString())
                        type = ProductCategory.None;
                    else if (tmp[0] == ProductCategory.Recorder.ToString())
                        type = ProductCategory.Recorder;
                    else if (tmp[0] == ProductCategory.Camera.ToString())
                        type = ProductCategory.Camera;
                    else if (tmp[0] == ProductCategory.Software.ToString())
                        type = ProductCategory.Software;
                }

                if (tmp.Count() > 1)
                    family = tmp[1];

                if (tmp.Count() > 2)
                    model = tmp[2];

                if (tmp.Count() > 3)
                    tagId = tmp[3];

                if (tmp.Count() > 4)
                    webLink = tmp[4];
            }

            /// <summary>
            /// Empty defaults make a fresh instance serialize as "None;;;;"; partNumber and
            /// databaseModel are left null.
            /// </summary>
            public ProductType()
            {
                model = "";
                family = "";
                type = ProductCategory.None;
                tagId = "";
                webLink = "";
            }
        }

        public static ProductType SelectedProductType = new ProductType();
        /// <summary>
        /// Keyed by trimmed part number; the software map is keyed by model name instead.
        /// </summary>
        public static Dictionary<string, ProductType> ProductRecorderMap = new Dictionary<string, ProductType>();
        public static Dictionary<string, ProductType> ProductCameraMap = new Dictionary<string, ProductType>();
        public static Dictionary<string, ProductType> ProductSoftwareMap = new Dictionary<string, ProductType>();

        /// <summary>
        /// Holds the raw JSON text: first the local file's text when it is non-empty, then the
        /// embedded text whenever the fallback reads it.
        /// </summary>
        public static string ProductFileContent = "";

        /// <summary>
        /// Family name to products in that family, in the order they appear in the JSON.
        /// </summary>
        public static Dictionary<string, List<ProductType>> CameraFamilyMap = new Dictionary<string, List<ProductType>>();
        public static Dictionary<string, List<ProductType>> RecorderFamilyMap = new Dictionary<string, List<ProductType>>();
        public static Dictionary<string, List<ProductType>> SoftwareFamilyMap = new Dictionary<string, List<ProductType>>();

        /// <summary>
        /// Declared async void, so callers cannot await it. When the local file exists, the
        /// constructor continues at the first await and the maps fill later. When it does not
        /// exist, no await occurs and the method finishes before returning.
        /// </summary>
        public static async void LoadProductFile()
        {
            // Check if merge product file was generated before
            string localProductFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Produces "<LocalApplicationData>/Products.json".
            localProductFilePath = Path.Combine(localProductFilePath, "Products") + ".json";
            string DAMProductFileContent = "";

            if (File.Exists(localProductFilePath))
            {
                // The file read runs on a worker thread; the lambda writes the captured local that
                // is tested below.
                await Task.Run(() =>
                {
                    DAMProductFileContent = File.ReadAllText(localProductFilePath);
                });
            }
          
            if (DAMProductFileContent != "")
            {
                ProductFileContent = DAMProductFileContent;
                Console.WriteLine("Found content for product file");
            }
           

            bool loadError = false;
            // Deserialize JSON
            product_folders_list productFileRepresentation = null;
            try
            {
                productFileRepresentation = JsonConvert.DeserializeObject<product_folders_list>(DAMProductFileContent);
            }
            catch(Exception e)
            {
                loadError = true;
            }

            // A successful parse still counts as a failure when any of the three arrays is absent.
            loadError |= (productFileRepresentation == null
                           || productFileRepresentation.Recorders == null || productFileRepresentation.Cameras_Encoders == null || productFileRepresentation.VideoManagementSoftware == null);
            // Falls back to the embedded resource when the local file is missing, empty,
            // unparsable or incomplete.
            if (loadError || DAMProductFileContent == "")
            {
                // Try to load local file
                Stream stream = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream("PritaRo.DataFiles.ProductsPage.Products.json");

                try
                {
                    using (var reader = new StreamReader(stream))
                    {
                        DAMProductFileContent = reader.ReadToEnd();
                        ProductFileContent = DAMProductFileContent;
                    }

                    // Cleared so that the embedded text is parsed below, even if the local text
                    // had failed.
                    loadError = false;
                }
                catch (Exception e)
                {
                    // Emptied text skips parsing, so the maps keep whatever they held before this
                    // call.
                    DAMProductFileContent = "";
                    Console.WriteLine("Error while loading product file:" + e.Message);
                    loadError = true;
                }
            }

            // Try to load from local file
            if ((!loadError) && DAMProductFileContent != "")
            {
                // Parses whichever text survived; when the local file was usable, the same text is
                // parsed a second time here.
                try
                {
                    productFileRepresentation = JsonConvert.DeserializeObject<product_folders_list>(DAMProductFileContent);
                }
                catch (Exception e)
                {
                    loadError = true;
                }

                loadError |= (productFileRepresentation == null
                           || productFileRepresentation.Recorders == null || productFileRepresentation.Cameras_Encoders == null || productFileRepresentation.VideoManagementSoftware == null);
                // The maps are cleared only after a successful parse, so a failed load never
                // leaves them half-empty.
                if (!loadError)
                {
                    // Swipe To Select Product Feature
                    // Recorders
                    ProductRecorderMap.Clear();
                    ProductCameraMap.Clear();
                    ProductSoftwareMap.Clear();
                    RecorderFamilyMap.Clear();
                    CameraFamilyMap.Clear();
                    SoftwareFamilyMap.Clear();

                    foreach (product_folder productRecord in productFileRepresentation.Recorders)
                    {
                        // Compares with "" only; records with empty series or model are dropped
                        // from both maps.
                        if ((productRecord.TagSeries != "") && (productRecord.TagModel != ""))
                        {
                            ProductType tmp = new ProductType() { family = productRecord.TagSeries, model = productRecord.TagModel, tagId = productRecord.TagID
                                                                    ,webLink = productRecord.WebLink};
                            // product part number
                            if (productRecord.AgileModelNumbers.Contains(","))
                            {
                                foreach (string number in productRecord.AgileModelNumbers.Split(','))
                                {
                                    if (!ProductRecorderMap.ContainsKey(number.Trim()))
                                        ProductRecorderMap.Add(number.Trim(), tmp);
                                    else
                                    {
                                        Console.WriteLine("ProductRecorderMap duplicate entry for:" + number.Trim());
                                    }
                                }
                            }
                            else if (productRecord.AgileModelNumbers != "")
                            {
                                if (!ProductRecorderMap.ContainsKey(productRecord.AgileModelNumbers.Trim()))
                                    ProductRecorderMap.Add(productRecord.AgileModelNumbers.Trim(), tmp);
                                else
                                {
                                    Console.WriteLine("ProductRecorderMap duplicate entry for:" + productRecord.AgileModelNumbers.Trim());
                                }
                            }

                            // product family
                            if (!RecorderFamilyMap.ContainsKey(productRecord.TagSeries))
                                RecorderFamilyMap.Add(productRecord.TagSeries, new List<ProductType> { tmp });
                            else
                                RecorderFamilyMap[productRecord.TagSeries].Add(tmp);
                        }
                    }

                    // Camera
                    foreach (product_folder productRecord in productFileRepresentation.Cameras_Encoders)
                    {
                        // Same filtering and part-number handling as recorders, but the part
                        // numbers come from CameraPart.
                        if ((productRecord.TagSeries != "") && (productRecord.TagModel != ""))
                        {
                            ProductType tmp = new ProductType()
                            {
                                family = productRecord.TagSeries,
                                model = productRecord.TagModel,
                                tagId = productRecord.TagID,
                                webLink = productRecord.WebLink
                            };
                            // product part number
                            if (productRecord.CameraPart.Contains(","))
                            {
                                foreach (string number in productRecord.CameraPart.Split(','))
                                {
                                    if (!ProductCameraMap.ContainsKey(number.Trim()))
                                        ProductCameraMap.Add(number.Trim(), tmp);
                                    else
                                    {
                                        Console.WriteLine("ProductCameraMap duplicate entry for:" + number.Trim());
                                    }

                                }
                            }
                            else if (productRecord.CameraPart != "")
                            {
                                if (!ProductCameraMap.ContainsKey(productRecord.CameraPart.Trim()))
                                    ProductCameraMap.Add(productRecord.CameraPart.Trim(), tmp);
                                else
                                {
                                    Console.WriteLine("ProductCameraMap duplicate entry for:" + productRecord.CameraPart.Trim());
                                }
                            }

                            // product family
                            if (!CameraFamilyMap.ContainsKey(productRecord.TagSeries))
                                CameraFamilyMap.Add(productRecord.TagSeries, new List<ProductType> { tmp });
                            else
                                CameraFamilyMap[productRecord.TagSeries].Add(tmp);
                        }
                    }

                    // Server
                    foreach (product_folder productRecord in productFileRepresentation.VideoManagementSoftware)
                    {
                        if ((productRecord.TagSeries != "") && (productRecord.TagModel != ""))
                        {
                            ProductType tmp = new ProductType()
                            {
                                family = productRecord.TagSeries,
                                model = productRecord.TagModel,
                                tagId = productRecord.TagID,
                                webLink = productRecord.WebLink
                            };

                            // Software is keyed by TagModel, so two software records with the same
                            // model keep only the first.
                            if (!ProductSoftwareMap.ContainsKey(productRecord.TagModel))
                                ProductSoftwareMap.Add(productRecord.TagModel, tmp);
                            else
                                Console.WriteLine("ProductSoftwareMap duplicate entry for:" + productRecord.TagModel);

                            // product family
                            if (!SoftwareFamilyMap.ContainsKey(productRecord.TagSeries))
                                SoftwareFamilyMap.Add(productRecord.TagSeries, new List<ProductType> { tmp });
                            else
                                SoftwareFamilyMap[productRecord.TagSeries].Add(tmp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: the troubleshooting XML is loaded synchronously, product loading is
        /// started without waiting, and pages are built last.
        /// </summary>
        public App()
        {
            DependencyService.Get<IDeviceInfoService>().SetPortraitMode(true);
            App.thisApp = this;

            LoadTroubleshootingXML();
            LoadProductFile();

            DatabaseHandler.InitDatabase();

            int width = DeviceScreenWidth;
            int type = DeviceScreenSize;
            
            object[] param = new object[2] { type, width };
            // MainHomePage is created by reflection, so it needs a public constructor taking two
            // ints in the order (size, width).
            Page paramsObj = (Page)Activator.CreateInstance(Type.GetType("PritaRo.MainHomePage"), param);

            CustomNavigationPage homePage = new CustomNavigationPage(paramsObj)
            {
                MainTitle = paramsObj.Title,
                MainIcon = paramsObj.IconImageSource,
            };

            // White bar text is set everywhere except iOS.
            if (Device.RuntimePlatform != "iOS")
                homePage.BarTextColor = Color.White;

            // The home page is prepared here but not shown; MainPage starts on the animation page
            // instead.
            savedMainPage = new RootPage(homePage);

            // On iOS the animation page is created with its background disabled.
            if (Device.RuntimePlatform == "iOS")
                MainPage = new CustomNavigationPage(new FirstAnimationPage() { EnableBackground = false });
            else
                MainPage = new CustomNavigationPage(new FirstAnimationPage());
         
            MainMDPageRef = MainPage;

            Plugin.Media.CrossMedia.Current.Initialize();
        }

        protected override void OnStart()
        {
            // Handle when your app starts

        }

        /// <summary>
        /// Stops the intro animation only if its page exists and it is still running.
        /// </summary>
        protected override void OnSleep()
        {
            // Handle when your app sleeps
            if (FirstAnimationPage.animationPage !=null && FirstAnimationPage.animationRunning)
            {
                FirstAnimationPage.StopAnimation(FirstAnimationPage.animationPage);
            }
        }

        /// <summary>
        /// Runs only on Android. On other platforms it returns early and leaves targetUri and
        /// targetType as they were.
        /// </summary>
        protected override async void OnResume()
        {
            if (DeviceUtility.DeviceFamily != DeviceFamily.Android)
                return;

            // Handle when your app resumes
            if (targetUri != null && targetType != "")
            {
                // Showing delay
                activityIndicator = UserDialogs.Instance.Loading("Please Wait ...", null, null, true, null);
                // Fixed three-second wait with a loading dialog before access is revoked.
                await Task.Delay(TimeSpan.FromSeconds(3));
                activityIndicator.Hide();

                DependencyService.Get<IStreamService>().RevokeAuth(targetUri, targetType);

                // Pop back the pdf
                if (App.savedMainPage is RootPage)
                {
                    // Pops only when the topmost page of the Detail stack is a PDFPage, so other
                    // pages are left in place.
                    int count = (App.savedMainPage as RootPage).Detail.Navigation.NavigationStack.Count;
                    if ((count>0) && ((App.savedMainPage as RootPage).Detail.Navigation.NavigationStack[count-1] is PDFPage))
                        await (App.savedMainPage as RootPage).Detail.Navigation.PopAsync();

                }
            }

            // Reset after every Android resume, whether or not a target was pending.
            targetUri = null;
            targetType = "";
        }
    }
}

/*
 * Shows a web page or embedded HTML without changing screen orientation. The constructor either
 * keeps the address or, for the "!!AboutPage" and "!!EulaPage" markers, reads an embedded HTML
 * resource into htmlForPage and empties the address. On the first appearance with a connection,
 * OnAppearing loads one of three things: an AuditReport.docx beside a stream-service path for
 * "doc.doc", the remote address with a Navigated handler that manages the loading dialog and the
 * Prev and Next items, or the stored HTML. On Apple, mailto links open in the system launcher, and
 * on the EULA page absolute non-file links open outside the app.
 */
using System;
using Xamarin.Essentials;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;


namespace PritaRo
{
    public partial class GenericWebPageNoRotation : CustomContentPage
    {
        /// <summary>
        /// Protected so derived pages can use the same dialog. It is reused across appearances and
        /// hidden in OnDisappearing.
        /// </summary>
        protected IProgressDialog activityIndicator;
        string url = "";
        bool firstTimeAppearing = true;
        /// <summary>
        /// Embedded page text, loaded only when url is empty.
        /// </summary>
        string htmlForPage = "";
        public WebView browser;
        /// <summary>
        /// Derived pages can set this to false to keep Prev hidden even when back history exists.
        /// </summary>
        protected bool isAllowedToGoBack = true;
        public bool disablePrev;
        /// <summary>
        /// When set, its directory holds the docx. Otherwise the directory of the stream service's
        /// temporary file path is used.
        /// </summary>
        public string wordDocPath = "";
        ToolbarItem webPrevButton;
        ToolbarItem webNextButton;
        ToolbarItem toolButtonWebBrowserTitle;
        public ToolbarItem HomePageButton;
        bool firstTimeWidth = true;

        public GenericWebPageNoRotation(string title, string url)
        {
            InitializeComponent();

            browser = WebBrowser;
            Title = title;

            if(DeviceUtility.DeviceFamily == DeviceFamily.Apple)
            {
                // On Apple the loading label is moved 60 units down.
                LoadingLabel.Margin = new Thickness(0, 60, 0, 0);
            }

            // Attached in the constructor, so it applies to every load, embedded HTML included.
            // Cancel is set while the event is still being raised, and the launch is started
            // without waiting for it.
            WebBrowser.Navigating += (sender, e) =>
            {
                if (DeviceFamily.Apple == DeviceUtility.DeviceFamily && e.Url != null && e.Url.Contains("mailto"))
                {
                    Launcher.OpenAsync(new Uri(e.Url));
                    e.Cancel = true;
                }
            };

            // Both markers start from the About resource stream. The EULA marker swaps in the EULA
            // resource and adds a second Navigating handler.
            if (url.StartsWith("!!AboutPage") || url.StartsWith("!!EulaPage"))
            {
                Assembly assembly = typeof(MainProductPage).GetTypeInfo().Assembly;
                string text = "";
                Stream stream = assembly.GetManifestResourceStream("PritaRo.DataFiles.HelpPage.About.html");
                if (url.StartsWith("!!EulaPage"))
                {
                    WebBrowser.Navigating += (sender, e) =>
                    {
                        // Well-formed absolute addresses not starting with "file" (any case) open
                        // in the system launcher and are cancelled in the web view, so only local
                        // links navigate inside it.
                        if (Uri.IsWellFormedUriString(e.Url, UriKind.Absolute) && !e.Url.StartsWith("file", true, System.Globalization.CultureInfo.CurrentCulture))
                        {
                            Launcher.OpenAsync(new Uri(e.Url));
                            e.Cancel = true;
                        }
                    };
                    stream = assembly.GetManifestResourceStream("PritaRo.DataFiles.Eula.EulaGuru.html");
                }
                using (StreamReader reader = new StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }
                if (url.StartsWith("!!AboutPage"))
                {
                    // Inserts a platform prefix before the first "tplt.txt", giving
                    // "android-tplt.txt" or "apple-tplt.txt". If the text is absent, IndexOf
                    // returns -1 and Insert throws.
                    int placetoinsert = text.IndexOf("tplt.txt");
                    if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                    {
                        text = text.Insert(placetoinsert, "android-");
                    }
                    else
                    {
                        text = text.Insert(placetoinsert, "apple-");
                    }
                }
                // An empty url makes OnAppearing show htmlForPage instead of loading an address.
                this.url = "";
                htmlForPage = text;
            }
            else
            {
                this.url = url;
            }

            #region Prev Button
            webPrevButton = new ToolbarItem
            {
                Text = "Prev",
                Priority = 2,
                Order = (DeviceUtility.DeviceFamily == DeviceFamily.Apple) ?
                                        ToolbarItemOrder.Secondary : ToolbarItemOrder.Primary,
                Command = new Command(() =>
                {
                    PrevWebPage();
                })
            };
            #endregion

            #region Next Button
            webNextButton = new ToolbarItem
            {
                Text = "Next",
                Priority = 3,
                Order = (DeviceUtility.DeviceFamily == DeviceFamily.Apple) ?
                                        ToolbarItemOrder.Secondary : ToolbarItemOrder.Primary,
                Command = new Command(() =>
                {
                    NextWebPage();
                })
            };
            #endregion
        }

        /// <summary>
        /// Lets derived pages show or hide the XAML loading label.
        /// </summary>
        protected void ShowLoadingLabel(bool show)
        {
            LoadingLabel.IsVisible = show;
        }

        /// <summary>
        /// Only replaces url, which OnAppearing reads once, so a call has effect only before the
        /// first appearance with a connection.
        /// </summary>
        protected void AddWebBrowserTitleBar(string url)
        {
            this.url = url;
        }


        /// <summary>
        /// Unlike GenericWebPage, this does not remove Prev itself, and the Navigated handler
        /// updates it after loading.
        /// </summary>
        private void PrevWebPage()
        {
            if (WebBrowser.CanGoBack)
            {
                WebBrowser.GoBack();
            }
        }

        private void NextWebPage()
        {
            if (WebBrowser.CanGoForward)
            {
                WebBrowser.GoForward();
            }
        }

        /// <summary>
        /// The first Width change after an appearance is skipped, and later ones set ForReload to
        /// twice the width, so a width of 400 gives 800.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == WidthProperty.PropertyName)
            {
                if (firstTimeWidth == true)
                {
                    firstTimeWidth = false;
                }
                else
                {
                    WebBrowser.ForReload = Width * 2;
                }
            }
        }

        /// <summary>
        /// Only resets the width flag and hides the dialog if it is showing. No orientation lock is
        /// changed here.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            firstTimeWidth = true;
            if (activityIndicator != null)
            {
                if (activityIndicator.IsShowing)
                {
                    activityIndicator.Hide();
                }
            }
        }

        /// <summary>
        /// async void, so the caller continues while the connection check and later loads run.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (activityIndicator == null)
            {
                activityIndicator = UserDialogs.Instance.Loading("Checking Internet connection...", null, null, true, null);
            }
            else
            {
                activityIndicator.Title = "Checking Internet connection...";
                activityIndicator.Show();
            }
            bool connectionEstablished = await DependencyService.Get<IWifiSettingsService>().CheckInternetConnectionAsync();
            activityIndicator.Hide();
            if (!connectionEstablished)
            {
                if (activityIndicator.IsShowing)
                {
                    activityIndicator.Hide();
                }
                await AlertsClass.AlertInternetConnection(this);
                // Without a connection the page alerts and pops, and nothing is loaded.
                await Navigation.PopAsync();
            }
            else
            {
                if (firstTimeAppearing)
                {
                    firstTimeAppearing = false;
                    WebBrowser.Navigating += (sender, e) =>
                    {
                    };

                    if (!disablePrev && toolButtonWebBrowserTitle != null)
                    {
                        ToolbarItems.Add(toolButtonWebBrowserTitle);
                    }
                    // For "doc.doc", the docx path is the chosen path's directory plus
                    // "/AuditReport.docx". "/data/files/test.tmp" gives
                    // "/data/files/AuditReport.docx". This branch opens no dialog and attaches no
                    // Navigated handler.
                    if (url == "doc.doc")
                    {
                        string downloadPath = "";
                        if (wordDocPath == "")
                        {
                            // Only the path from the out parameter is needed, so the stream is
                            // closed at once.
                            DependencyService.Get<IStreamService>().GetStream("test.tmp", out downloadPath).Close();
                        }
                        else
                        {
                            downloadPath = wordDocPath;
                        }
                        int i = downloadPath.LastIndexOf('/');
                        // The length arithmetic reduces to Substring(0, i), which keeps everything
                        // before the last '/'.
                        downloadPath = downloadPath.Substring(0, downloadPath.Length - (downloadPath.Length - i));
                        downloadPath += "/AuditReport.docx";

                        WebBrowser.IsDocumentation = true;
                        WebBrowser.Source = downloadPath;
                    }
                    else if (url != "")
                    {
                        // A new loading dialog is opened only for remote addresses, and the
                        // Navigated handler hides it.
                        activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true, null);

                        WebBrowser.Navigated += async (object sender, WebNavigatedEventArgs e) =>
                        {
                            // On Apple, only a failure with an empty Url alerts and pops, and
                            // other Apple failures just hide the dialog. Elsewhere every failure
                            // alerts and pops.
                            if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                            {
                                if (e.Result == WebNavigationResult.Failure && e.Url == "")
                                {
                                    if (activityIndicator.IsShowing)
                                    {
                                        activityIndicator.Hide();
                                    }
                                    await AlertsClass.AlertInternetConnection(this);
                                    await Navigation.PopAsync();
                                    return;
                                }
                                else if (e.Result == WebNavigationResult.Failure)
                                {
                                    if (activityIndicator.IsShowing)
                                    {
                                        activityIndicator.Hide();
                                    }
                                    return;
                                }
                            }
                            else
                            {
                                if (e.Result == WebNavigationResult.Failure)
                                {
                                    if (activityIndicator.IsShowing)
                                    {
                                        activityIndicator.Hide();
                                    }
                                    await AlertsClass.AlertInternetConnection(this);
                                    await Navigation.PopAsync();
                                    return;
                                }
                            }

                            if (!disablePrev)
                            {
                                Task pause = Task.Delay(500);
                                await Task.WhenAll(pause);
                            }

                            if (activityIndicator.IsShowing)
                            {
                                activityIndicator.Hide();
                            }

                            if (!disablePrev)
                            {
                                // Prev appears only when back history exists and isAllowedToGoBack
                                // is true, and otherwise it is removed. Next tracks CanGoForward.
                                if (WebBrowser.CanGoBack && isAllowedToGoBack)
                                {
                                    if (!ToolbarItems.Contains(webPrevButton))
                                    {
                                        ToolbarItems.Add(webPrevButton);
                                    }
                                }
                                else
                                {
                                    if (ToolbarItems.Contains(webPrevButton))
                                    {
                                        ToolbarItems.Remove(webPrevButton);
                                    }
                                }
                                if (WebBrowser.CanGoForward)
                                {
                                    if (!ToolbarItems.Contains(webNextButton))
                                    {
                                        ToolbarItems.Add(webNextButton);
                                    }
                                }
                                else
                                {
                                    if (ToolbarItems.Contains(webNextButton))
                                    {
                                        ToolbarItems.Remove(webNextButton);
                                    }
                                }
                            }
                        };
                        // The source is set after the handler is attached, so the first Navigated
                        // event is handled.
                        WebBrowser.Source = url;
                    }
                    else
                    {
                        WebBrowser.Source = new HtmlWebViewSource
                        {
                            Html = htmlForPage
                        };
                    }
                    // Runs for all three branches, binding the web view's WidthRequest to the
                    // page's Width.
                    WebBrowser.BindingContext = this;
                    WebBrowser.SetBinding(WebView.WidthRequestProperty, "Width");
                }
            }
        }
    }
}

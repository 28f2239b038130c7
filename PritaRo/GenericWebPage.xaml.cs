/*
 * Shows a web page inside the app. The constructor chooses the page title and builds the address,
 * adding a product-family path for training videos. OnAppearing checks the internet connection,
 * and on the first successful appearance it attaches the navigation handlers and loads the address
 * once. The Navigated handler hides the loading dialog, closes the page on failures it treats as a
 * lost connection, finishes a logoff-then-load sequence, and adds or removes the Prev and Next
 * toolbar items to match the web view's history. OnAppearing unlocks rotation, and back navigation
 * and disappearing lock it to portrait again.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using Xamarin.Essentials;
using System.Collections.Generic;


namespace PritaRo
{
    public partial class GenericWebPage : CustomAllOrientationsContentPage
    {
        /// <summary>
        /// Final address set at the end of the constructor. OnAppearing loads it, and the Navigated
        /// handler compares each landed address against it to decide on the Prev item.
        /// </summary>
        string url = "";
        /// <summary>
        /// Cleared on the first appearance that finds a connection, so handlers are attached and
        /// the source is set only once even if the page appears again.
        /// </summary>
        bool firstTimeAppearing = true;
        /// <summary>
        /// Public reference to the XAML WebBrowser, assigned in the constructor.
        /// </summary>
        public WebView browser;
        /// <summary>
        /// When true, the Navigated handler skips its 500 ms pause and never touches the Prev or
        /// Next toolbar items.
        /// </summary>
        public bool disablePrev;
        public string pdfPath = "";
        /// <summary>
        /// Created in the constructor but added to ToolbarItems only by the Navigated handler, when
        /// history allows it.
        /// </summary>
        ToolbarItem webPrevButton;
        ToolbarItem webNextButton;
        ToolbarItem toolButtonWebBrowserTitle;
        /// <summary>
        /// Loading dialog kept across appearances: it is created on first use, then retitled and
        /// shown again on later appearances.
        /// </summary>
        IProgressDialog activityIndicator;
        /// <summary>
        /// True until the first Width change after each appearance. That change is ignored and
        /// later ones trigger a reload value, and OnDisappearing sets the flag back to true.
        /// </summary>
        bool firstTimeWidth = true;
        /// <summary>
        /// Set when OnAppearing loads a logoff address in place of url. The next Navigated event
        /// clears it and loads url.
        /// </summary>
        bool forceLogOff = false;

        public GenericWebPage(string title, string url)
        {
            InitializeComponent();
            // The background is off unless the signup title is used on an Apple device.
            // OnAppearing turns it off again once loading starts without error.
            EnableBackground = false;
            if (title == "Documentation")
            {
                WebBrowser.IsDocumentation = true;
            }
            else if (title == "AuditReportPdf")
            {
                // The caller's key becomes a readable title before Title is assigned below.
                title = "Audit Report";
            }
            else if (title == "Email List Signup")
            {
                if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                {
                    EnableBackground = true;
                }
            }
            browser = WebBrowser;

            // Picture titles are split on underscores and the second segment is used, so
            // "Picture_Cable check" gives "Cable check". A title with no underscore makes index 1
            // throw.
            if (title.StartsWith("Picture"))
            {
                if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                {
                    Title = title.Split('_')[1];
                }
                else
                {
                    // Outside Android the title is fixed, and the segment appears as a secondary
                    // toolbar item instead.
                    Title = "Troubleshooting";
                    string subtitle = title.Split('_')[1];

                    // Keeps at most 40 characters and adds "..." only when something was cut. A
                    // 55-character segment becomes 40 characters plus "...", and a 40-character
                    // one stays whole.
                    string filename = subtitle.Substring(0, Math.Min(40, subtitle.Length));
                    if (filename.Length < subtitle.Length)
                    {
                        filename += "...";
                    }

                    // The item's action is empty, so the item only displays the name.
                    ToolbarItems.Add(new ToolbarItem(filename, "", () =>
                    {}, ToolbarItemOrder.Secondary, 1));
                }
            }
            else
            {
                Title = title;
            }

            // With a selected family, a path chosen by the family name is added to the address
            // passed in. The StartsWith checks run in order and the first match wins, and a family
            // matching none leaves the address unchanged.
            if (title.StartsWith("Training Videos") && App.SelectedProductType.family != "")
            {
                string family = App.SelectedProductType.family;
                string webLink = App.SelectedProductType.webLink;
                if (family.StartsWith("8000"))
                {
                    url += "/enduser/recordingplatforms/8000seriesrecorder?fromGuru=true";
                }
                else if (family.StartsWith("8724 V Tribrid"))
                {
                    url += "/enduser/recordingplatforms/8724vtribridrecorder?fromGuru=true&gurutitle=8724%20V%20Tribrid%20Recorder";
                }
                else if (family.StartsWith("4000"))
                {
                    url += "/enduser/recordingplatforms/4000series?fromGuru=true&gurutitle=4000%20C%20Series%20Hybri%20NVRs";
                }
                else if (family.StartsWith("6000"))
                {
                    url += "/enduser/recordingplatforms/6000seriesrecorder";
                }
                else if (family.StartsWith("9000"))
                {
                    url += "/enduser/recordingplatforms/9000seriesrecorder?fromGuru=true";
                }
                else if (family.StartsWith("X-Series"))
                {
                    // Inside the X-Series branch, the IPX variant is told apart by Contains.
                    if (family.Contains("X-Series IPX"))
                    {
                        url += "/enduser/recordingplatforms/x-seriesalliprecorder(ipx)?fromGuru=true";
                    }
                    else
                    {
                        url += "/enduser/recordingplatforms/x-seriesrecorder?fromGuru=true";
                    }
                }
                else if (family.StartsWith("EL Series"))
                {
                    url += "/enduser/recordingplatforms/el-seriesalliprecorder?fromGuru=true";
                }
                else if (family.StartsWith("All IP Cameras"))
                {
                    url += "/enduser/peripherals?gurusearch=camera&fromguru=true&gurutitle=IP%20Cameras";
                }
                else if (family.StartsWith("Command"))
                {
                    // For this family and the two like it below, a non-empty webLink replaces the
                    // whole address instead of extending it.
                    if (webLink != "" && webLink != null)
                    {
                        url = webLink;
                    }
                    else
                    {
                        url += "/enduser/applications?fromGuru=true&gurusearch=command&gurutitle=Command%20Software";
                    }
                }
                else if (family.StartsWith("RideSafe"))
                {
                    // This branch chooses its path from the product model, not the family.
                    if (App.SelectedProductType.model.Contains("RideSafe XT"))
                    {
                        url += "/enduser/recordingplatforms/ridesafer6(xtseriesnvrs)?fromGuru=true";
                    }
                    else
                    {
                        url += "/enduser/recordingplatforms/ridesafe(gt,mt,andrtseriesnvrs)?fromGuru=true";
                    }
                }
                else if (family.StartsWith("Searchlight"))
                {
                    if (webLink != "" && webLink != null)
                    {
                        url = webLink;
                    }
                    else
                    {
                        url += "/enduser/applications?fromGuru=true&gurusearch=searchlight&gurutitle=SearchLight%20Software";
                    }
                }
                else if (family.StartsWith("Visual Intelligence"))
                {
                    if (webLink != "" && webLink != null)
                    {
                        url = webLink;
                    }
                    else
                    {
                        url += "/enduser/applications?fromGuru=true&gurusearch=administrators%20console%2CLive%20Monitoring%20Console%2CEvidence%20Manager%20and%20Investigator%2CEvidence%20Reviewer&gurutitle=Visual%20Intelligence";
                    }
                }
            }
            // Only the constructor parameter was changed above, and this copies it into the field
            // that OnAppearing reads.
            this.url = url;
            #region Prev Button
            // On Apple both items go to the secondary menu, elsewhere to the primary bar. Priority
            // 2 and 3 places Prev before Next.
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
        /// Goes back one step, then drops the Prev item if no earlier history remains. The
        /// Navigated handler may add it again after the page loads.
        /// </summary>
        private void PrevWebPage()
        {
            if (WebBrowser.CanGoBack)
            {
                WebBrowser.GoBack();
                if (!WebBrowser.CanGoBack && ToolbarItems.Contains(webPrevButton))
                {
                    ToolbarItems.Remove(webPrevButton);
                }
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
        /// Goes back one step without changing any toolbar item, unlike PrevWebPage.
        /// </summary>
        private void PrevWizardPage()
        {
            if (WebBrowser.CanGoBack)
            {
                WebBrowser.GoBack();
            }
        }


        /// <summary>
        /// Locks portrait again before normal back handling, undoing SetPortraitMode(false) from
        /// OnAppearing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            DependencyService.Get<IDeviceInfoService>().SetPortraitMode(true);
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// The first Width change after an appearance is skipped, and later ones set
        /// WebBrowser.ForReload to twice the width, so a width of 400 gives 800.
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
        /// Locks portrait, sets WebBrowser.ToDisappear, and resets firstTimeWidth so the next
        /// appearance again ignores its first Width change.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DependencyService.Get<IDeviceInfoService>().SetPortraitMode(true);
            WebBrowser.ToDisappear = true;
            firstTimeWidth = true;
        }

        /// <summary>
        /// async void, so the awaits below return control to the caller and the rest runs as the
        /// connection check and dialogs complete.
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
            // The loading dialog is hidden whether or not the check succeeds.
            bool connectionEstablished = await DependencyService.Get<IWifiSettingsService>().CheckInternetConnectionAsync();
            activityIndicator.Hide();
            if (!connectionEstablished)
            {
                if (activityIndicator.IsShowing)
                {
                    activityIndicator.Hide();
                }
                // Without a connection the page alerts and pops itself. firstTimeAppearing stays
                // true and no source is set.
                await AlertsClass.AlertInternetConnection(this);
                await Navigation.PopAsync();
            }
            else
            {
                if (firstTimeAppearing)
                {
                    firstTimeAppearing = false;
                    WebBrowser.Navigating += async (sender, e) =>
                    {
                        Console.WriteLine("Navigating url:" + e.Url + " event:" + e.NavigationEvent.ToString());
                        // On Apple devices, mailto links are cancelled in the web view (before the
                        // await, while the event is still being raised) and opened by the system launcher.
                        if (DeviceFamily.Apple == DeviceUtility.DeviceFamily && e.Url != null && e.Url.Contains("mailto"))
                        {
                            e.Cancel = true;
                            await Launcher.OpenAsync(new Uri(e.Url));
                        }
                    };

                    if (!disablePrev && toolButtonWebBrowserTitle != null)
                    {
                        ToolbarItems.Add(toolButtonWebBrowserTitle);
                    }
                    // Allows rotation while the page is shown, and the back button and
                    // OnDisappearing restore portrait.
                    DependencyService.Get<IDeviceInfoService>().SetPortraitMode(false);
                    // A new "Please wait..." dialog replaces the stored one, and the Navigated
                    // handler or the picture branch hides it.
                    activityIndicator = UserDialogs.Instance.Loading("Please wait...", null, null, true, null);

                    WebBrowser.Navigated += async (object sender, WebNavigatedEventArgs e) =>
                    {
                        Console.WriteLine("Navigated url:" + e.Url + " event:" + e.NavigationEvent.ToString());

                        // On Apple, only a failure with an empty Url counts as a lost connection
                        // (alert and pop). Other Apple failures just hide the dialog and stop,
                        // leaving the toolbar unchanged. On other platforms every failure alerts
                        // and pops.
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
                        // Completes the logoff sequence started in OnAppearing. The first
                        // Navigated after the logoff load clears the flag and loads url, and the
                        // hidden browser is shown again 2.5 seconds later on the main thread. The
                        // rest of this handler still runs for the logoff event.
                        if (forceLogOff)
                        {
                            forceLogOff = false;
                            WebBrowser.Source = url;
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await Task.Delay(2500);
                                WebBrowser.IsVisible = true;
                            });
                        }
                        // Waits 500 ms before hiding the dialog and reading CanGoBack and
                        // CanGoForward.
                        if (!disablePrev)
                        {
                            Task pause = Task.Delay(500);
                            await Task.WhenAll(pause);
                        }

                        if (activityIndicator.IsShowing)
                        {
                            activityIndicator.Hide();
                        }

                        // Prev is removed on returning to the starting address. It is added when
                        // back history exists, the address differs from url, and it is not the
                        // excluded login address. It is also removed whenever there is no back
                        // history. Next is shown exactly when forward history exists.
                        if (!disablePrev)
                        {
                            if (WebBrowser.CanGoBack)
                            {
                                if (e.Url == url)
                                {
                                    if (ToolbarItems.Contains(webPrevButton))
                                    {
                                        if (ToolbarItems.Contains(webPrevButton))
                                        {
                                            ToolbarItems.Remove(webPrevButton);
                                        }
                                    }
                                }
                                if (!ToolbarItems.Contains(webPrevButton) && url != e.Url && !e.Url.Contains("partners.vendor.example/partner-login"))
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

                    // Set only when assigning the Source below throws.
                    bool hasError = false;

                    // An "img:" address names a bundled troubleshooting picture, so "img:wiring"
                    // is wrapped in HTML pointing at wiring.jpg. The folder prefix differs between
                    // Apple and Android, and other device families get no source.
                    if (url.StartsWith("img:", StringComparison.CurrentCulture))
                    {
                        string picture = url.Substring(4);

                        // The dialog is hidden here because the local picture needs no wait.
                        if (activityIndicator.IsShowing)
                        {
                            activityIndicator.Hide();
                        }

                        if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                        {
                            string html = "<body bgcolor=\"FFFFFF\"><img id=\"resizeImage\" src=\"Images/troubleshooting/" + picture + ".jpg\" width=\"100%\" alt=\"\" align=\"middle\" /></body>";
                            WebBrowser.Source = new HtmlWebViewSource
                            {
                                Html = html
                            };
                        }
                        else if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                        {
                            string html = "<body bgcolor=\"FFFFFF\"><img id=\"resizeImage\" src=\"file:///android_asset/troubleshooting/" + picture + ".jpg\" width=\"100%\" alt=\"\" align=\"middle\" /></body>";
                            WebBrowser.Source = new HtmlWebViewSource
                            {
                                Html = html
                            };
                        }
                    }
                    else
                    {
                        try
                        {
                            // For training-site addresses that are not already the logoff address,
                            // the browser is hidden and the logoff page loads first. forceLogOff
                            // makes the Navigated handler load url afterwards.
                            if(url.Contains("onlinetraining.vendor") && !url.Contains("Logoff"))
                            {
                                WebBrowser.IsVisible = false;
                                WebBrowser.Source = "https://onlinetraining.vendor.example/Home/ctl/Logoff";
                                forceLogOff = true;
                            }
                            else
                            {
                                WebBrowser.Source = url;
                            }

                        }
                        catch (Exception)
                        {
                            hasError = true;
                        }
                    }

                    // A failed source assignment hides the dialog, alerts and pops the page.
                    // Otherwise WidthRequest is bound to the page's Width, so the web view follows
                    // the page width.
                    if (hasError == true)
                    {
                        activityIndicator.Hide();
                        await DisplayAlert("Error while loading document", "Please retry", "OK");
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        EnableBackground = false;
                        WebBrowser.BindingContext = this;
                        WebBrowser.SetBinding(WebView.WidthRequestProperty, "Width");
                    }
                }
            }
        }
    }
}

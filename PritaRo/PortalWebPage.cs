/*
 * Shows a Partner Portal page in an embedded browser that stays hidden behind a loading label
 * until the target page is reached. It logs in on the user's behalf by filling the portal's login
 * form with the stored credentials through JavaScript. OnAppearing checks storage permission,
 * internet access and stored credentials, then attaches the Navigating and Navigated handlers once
 * and sets the browser source. The handlers, DoUserLogin, SelectControl and WebPageLoaded share
 * the flags needInitialLogin, inLoggingProcess, initialSearchPageLoaded, webPageLoaded and
 * verifyUserLogin to decide when to log in and when to reveal the page. Android drives login, PDF
 * download and reveal mostly from Navigating, and Apple mostly from Navigated.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PritaRo
{
    public class PortalWebPage : GenericWebPageNoRotation
    {

        /// <summary>
        /// Pages under this prefix are portal downloads: the page becomes a file download, and the
        /// part after the prefix names the document.
        /// </summary>
        protected const string portalDownloadURL = "https://partners.vendor.example/download/";
        /// <summary>
        /// Stays true until a login or the first reveal clears it. Both handlers stop logging in
        /// once it is false, and DoUserLogin's retry loops end early when it turns false.
        /// </summary>
        protected bool needInitialLogin = true;
        protected bool initialSearchPageLoaded = false;
        /// <summary>
        /// Set while DoUserLogin is filling the form, so a second handler call cannot start a
        /// parallel login and WebPageLoaded does not reveal the page mid-login.
        /// </summary>
        protected bool inLoggingProcess = false;
        protected bool needToSelectControl = false;
        protected bool webPageLoaded = false;
        protected bool isForFileDownload = false;

        protected bool PDFDocWasOpened = false;

        protected string sourcePage = "";
        protected string sourcePageForDownload = "";

        /// <summary>
        /// Set on Android when the source page arrives while login is still pending and no
        /// select-control check was requested, so that WebPageLoaded still runs SelectControl.
        /// </summary>
        private bool verifyUserLogin = false;

        /// <summary>
        /// Last URL seen by Navigating. Early returns in that handler leave it unchanged.
        /// </summary>
        private string lastUrl = "";

        public PortalWebPage(string title, string url, string selectControl)
            : base(title,"")
        {
            // The flag text is compared after ToLower, so "True" and "TRUE" select the control
            // check, while any other text, such as "yes", does not.
            InitBrowserPage(url, selectControl.ToLower() == "true");
        }
        private void InitBrowserPage(string url, bool selectControl)
        {
            sourcePage = url;

            AddWebBrowserTitleBar(url);

            // For a download, the portal prefix is swapped for the download host prefix and the
            // remainder is kept, so the portal prefix plus "a.pdf" gives the download prefix plus
            // "a.pdf". Navigating compares later URLs against this value.
            if (sourcePage.StartsWith(portalDownloadURL))
            {
                isForFileDownload = true;
                sourcePageForDownload = "https://downloads.vendor.example/" + sourcePage.Substring(portalDownloadURL.Length);

                if(isForFileDownload)
                {
                    EnableBackground = false;
                }
            }
            needToSelectControl = selectControl;

            // On Apple, going back starts disabled. Navigated enables it again once the browser
            // leaves the source page.
            if(DeviceUtility.DeviceFamily == DeviceFamily.Apple)
            {
                isAllowedToGoBack = false;
            }

            // The browser stays hidden until WebPageLoaded makes it visible, so the login form
            // being filled is not shown.
            browser.IsVisible = false;

            this.ShowLoadingLabel(true);
        }
        private async void WebPageLoaded(IProgressDialog activityIndicator, bool needToCheckForSearchCtrl = false)
        {
            // Skipped while DoUserLogin is running. A later call, made after the login finishes,
            // reveals the page.
            if (inLoggingProcess)
            {
                System.Console.WriteLine("call for web page loaded but still in loging process");
                return;
            }

            await Task.Run( ()=>
            {
                // webPageLoaded must be set before SelectControl runs below, because SelectControl
                // returns null without querying the page while it is false.
                webPageLoaded = true;
                System.Console.WriteLine("web page loaded");

                Device.BeginInvokeOnMainThread( async () =>
                {
                    if (needToSelectControl || verifyUserLogin)
                    {
                        await SelectControl();
                    }

                    // For downloads only Apple shows the browser. On Android the Navigating
                    // handler opens the PDF through the device service instead.
                    if (isForFileDownload)
                    {
                        if( DeviceUtility.DeviceFamily == DeviceFamily.Apple )
                        {
                            if (activityIndicator != null && activityIndicator.IsShowing)
                            {
                                activityIndicator.Hide();
                            }
                            this.ShowLoadingLabel(false);

                            browser.IsVisible = true;
                        }
                    }
                    else
                    {
                        if (activityIndicator != null && activityIndicator.IsShowing)
                        {
                            System.Console.WriteLine("activity was showing with title: " + activityIndicator.Title);
                            activityIndicator.Hide();
                        }
                        System.Console.WriteLine("Setting web page visible");

                        this.ShowLoadingLabel(false);

                        browser.IsVisible = true;
                    }
                });

            });
        }
        private bool firstTimeNavigating = true;
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Android versions below 13 need storage permission for a download, and a refusal pops
            // the page before any loading starts.
            if(DeviceUtility.DeviceFamily == DeviceFamily.Android)
            {
                if (isForFileDownload && Xamarin.Essentials.DeviceInfo.Version.Major < 13 && ! await RequestPermissionClass.RequestPermission(new PermissionType[] { PermissionType.storage }, this))
                {
                    await Navigation.PopAsync();
                    return;
                }
            }
            
            // This connection-check dialog is created once and reused on later appearances by
            // resetting its title and showing it again.
            if( activityIndicator == null )
            {
                activityIndicator = UserDialogs.Instance.Loading("Checking Internet connection ...");
            }
            else
            {
                activityIndicator.Title = "Checking Internet connection ...";
                activityIndicator.Show();
            }

            var wifiSettingsService = DependencyService.Get<IWifiSettingsService>();

            var connectedToInternet = await wifiSettingsService.CheckInternetConnectionAsync();

            activityIndicator.Hide();

            // Without a connection the method returns with the browser still hidden and no source
            // set.
            if (connectedToInternet == false)
            {
                return;
            }
            string username;
            string password;
            string email;
            DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out username,out password, out email);
            // All three stored values must be non-empty; otherwise the user is asked to log in
            // first.
            if (username != "" && password != "" && email != "")
            {
                // Handlers are attached only on the first appearance that finds stored
                // credentials, so coming back to this page does not add them twice. After a trip
                // to the login page, this branch can still run on the next appearance.
                if (firstTimeNavigating == true)
                {
                    // The handlers below capture this local dialog, not the one used for the
                    // connection check.
                    IProgressDialog activityIndicator = UserDialogs.Instance.Loading("Please wait ...");
                    activityIndicator.Show();

                    firstTimeNavigating = false;

                    browser.Navigating += async (sender, e) =>
                    {
                        System.Console.WriteLine("Browser Navigating event:" + e.NavigationEvent.ToString() + " url:" + e.Url + " source:" + e.Source?.ToString() +
                                                 " sourcePage:" + sourcePage + " needInitialLogin:" + needInitialLogin);

                        // On Apple, mailto links go to the system handler instead of the browser,
                        // cancelled before the await, while the event is still being raised.
                        if (DeviceUtility.DeviceFamily == DeviceFamily.Apple && e.Url != null && e.Url.Contains("mailto"))
                        {
                            e.Cancel = true;
                            await Xamarin.Essentials.Launcher.OpenAsync(new Uri(e.Url));
                        }

                        if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                        {
                            bool newEvent = false;

                            if (e.NavigationEvent == WebNavigationEvent.NewPage && e.Url != sourcePage && e.Url != lastUrl)
                            {
                                newEvent = true;
                            }

                            // Only Refresh and NewPage events are acted on; other navigation
                            // events just update lastUrl.
                            if (e.NavigationEvent == WebNavigationEvent.Refresh || e.NavigationEvent == WebNavigationEvent.NewPage || newEvent)
                            {
                                // A portal download link opens a PDFPage for the part after the
                                // download prefix, with the dialog retitled while the page is
                                // pushed.
                                if (e.Url.StartsWith(portalDownloadURL))
                                {
                                    if (activityIndicator != null && activityIndicator.IsShowing)
                                    {
                                        activityIndicator.Title = "Loading PDF document";
                                    }

                                    await Navigation.PushAsync(new PDFPage("Documentation", App.SelectedProductType.family, 
                                        e.Url.Substring(portalDownloadURL.Length)) { ForceGoBack = false });

                                    if (activityIndicator != null && activityIndicator.IsShowing)
                                    {
                                        activityIndicator.Hide();
                                    }
                                }

                                // The rewritten download URL is opened through the device service.
                                // A null URI gets the connection alert; otherwise the URI and the
                                // PDF type are kept in App. PDFDocWasOpened is set in both cases.
                                if (isForFileDownload && e.Url.Contains(sourcePageForDownload))
                                {
                                    if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                                    {
                                        try
                                        {
                                            var fileTransferService = DependencyService.Get<IDeviceInfoService>();

                                            var targetURI = await fileTransferService.OpenPdf(e.Url);

                                            if (activityIndicator != null && activityIndicator.IsShowing)
                                            {
                                                activityIndicator.Hide();
                                            }
                                            if (targetURI == null)
                                            {
                                                await AlertsClass.AlertInternetConnection(this);
                                            }
                                            else
                                            {
                                                App.targetUri = targetURI;
                                                App.targetType = "application/pdf";
                                            }
                                            PDFDocWasOpened = true;
                                        }
                                        catch (Exception)
                                        {
                                            if (activityIndicator != null && activityIndicator.IsShowing)
                                            {
                                                activityIndicator.Hide();
                                            }
                                            // Any exception while opening the document warns the
                                            // user and leaves this page.
                                            await DisplayAlert("Warning", "Cannot open selected document", "OK");
                                            await Navigation.PopAsync();
                                            return;
                                        }
                                    }
                                }
                                else if (e.Url.Equals(sourcePage) && needInitialLogin)
                                {
                                    // Waits five seconds after the source page is reached before
                                    // deciding whether to reveal it.
                                    await Task.Delay(5000);

                                    string result = null;

                                    if (needToSelectControl)
                                    {
                                        result = await SelectControl();
                                    }

                                    System.Console.WriteLine("After select control:" + result + " needInitialLogin:" + needInitialLogin + " verifyLogin:" + verifyUserLogin);
                                    // && binds tighter than ||, so this reads as: (select-control
                                    // mode, the login field still present after SelectControl's
                                    // polling, and login still needed) or (no select-control mode,
                                    // login still needed, and neither login verification nor a
                                    // login in progress).
                                    if (needToSelectControl && result != null && needInitialLogin || (!needToSelectControl && needInitialLogin && !verifyUserLogin && !inLoggingProcess))
                                    {
                                        needInitialLogin = false;

                                        initialSearchPageLoaded = true;

                                        WebPageLoaded(activityIndicator);
                                    }
                                }
                                else if (e.Url.Contains("mn-login") && needInitialLogin)
                                {
                                    System.Console.WriteLine("Navigate event 2:" + e.NavigationEvent.ToString() + " url:" + e.Url + " needInitialLogin:" + needInitialLogin);
                                    // A session-expired marker in the login URL sends the browser
                                    // back to the source page instead of logging in. The early
                                    // return leaves lastUrl unchanged.
                                    if (e.Url.Contains("dam_wp_session_expired"))
                                    {
                                        System.Console.WriteLine("expired session forcing a refresh");
                                        browser.Source = sourcePage;
                                        browser.Reload();
                                        return;
                                    }

                                    // Only a login that filled both fields and submitted the form
                                    // marks the page as loaded and reveals it.
                                    if (await DoUserLogin(email, password, activityIndicator))
                                    {
                                        needInitialLogin = false;

                                        initialSearchPageLoaded = true;

                                        WebPageLoaded(activityIndicator, true);
                                    }
                                }
                            }
                        }

                        lastUrl = e.Url;
                    };
                    
                    browser.Navigated += async (sender, e) =>
                    {
                        System.Console.WriteLine("Browser Navigated event:" + e.NavigationEvent.ToString() + " url:" + e.Url + " initialSearchPageLoaded" + initialSearchPageLoaded
                            + " needInitialLogin:" + needInitialLogin + " sourcePage:" + sourcePage);

                        // Once the target page has been revealed, later navigations only update
                        // Apple's back permission and hide any open dialog; no further login
                        // handling happens.
                        if (initialSearchPageLoaded)
                        {
                            if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                            {
                                if (e.Url == sourcePage)
                                {
                                    isAllowedToGoBack = false;
                                }
                                else
                                {
                                    isAllowedToGoBack = true;   
                                }
                            }
                            if (activityIndicator != null && activityIndicator.IsShowing)
                            {
                                activityIndicator.Hide();
                            }
                            return;
                        }
                        if (e.NavigationEvent == WebNavigationEvent.Refresh || e.NavigationEvent == WebNavigationEvent.NewPage)
                        {
                            System.Console.WriteLine("Navigate event 1 :" + e.NavigationEvent.ToString() + " url:" + e.Url + " needInitialLogin:" + needInitialLogin);
                            if (e.Url.Contains("mn-login") && needInitialLogin)
                            {
                                if (e.Url.Contains("dam_wp_session_expired"))
                                {
                                    System.Console.WriteLine("expired session forcing a refresh");
                                    browser.Source = sourcePage;
                                    browser.Reload();
                                    return;
                                }
                                // Android marks the page loaded only after a successful login.
                                // Apple clears needInitialLogin whatever the result and leaves the
                                // reveal to the later navigation to the source page.
                                if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                                {
                                    if (await DoUserLogin(email, password, activityIndicator))
                                    {
                                        needInitialLogin = false;

                                        initialSearchPageLoaded = true;

                                        WebPageLoaded(activityIndicator, true);
                                    }
                                }
                                else
                                {
                                    await DoUserLogin(email, password, activityIndicator);
                                    needInitialLogin = false;
                                }

                            }
                            else
                            {
                                System.Console.WriteLine("Navigated: Source Page was:" + sourcePage + " and url is:" + e.Url);
                                // Contains rather than equality lets URLs that extend the source
                                // page URL match. Download pages also match on the rewritten
                                // download URL.
                                if (e.Url.Contains(sourcePage) || (isForFileDownload && e.Url.Contains(sourcePageForDownload)))
                                {
                                    Boolean webPageReady = true;

                                    if (needInitialLogin)
                                    {

                                        // On first arrival the page gets five seconds for a login
                                        // redirect. On Apple, a login still running after that
                                        // delay keeps the page hidden for now.
                                        await Task.Delay(5000);

                                        if (DeviceUtility.DeviceFamily == DeviceFamily.Apple && inLoggingProcess)
                                        {
                                            webPageReady = false;
                                        }
                                        else
                                        {
                                            initialSearchPageLoaded = true;
                                        }
                                    }
                                    else
                                    {
                                        initialSearchPageLoaded = true;
                                    }
                                    // On Android, with login still pending and no select-control
                                    // check, verifyUserLogin makes WebPageLoaded poll for the
                                    // login field through SelectControl before revealing the page.
                                    if (DeviceUtility.DeviceFamily == DeviceFamily.Android && needInitialLogin && !needToSelectControl)
                                    {
                                        verifyUserLogin = true;
                                    }
                                    if (webPageReady)
                                    {
                                        WebPageLoaded(activityIndicator);
                                    }
                                }
                            }
                        }
                    };

                    // The source is set only after both handlers are attached, so they see the
                    // first navigation events.
                    browser.Source = sourcePage;
                }
            }
            else
            {
                // Without stored credentials, the user chooses between opening the login page and
                // leaving this page.
                var response = await DisplayAlert("Login required", "To use this function it is necessary to login first."
                    + " Do you want to login now?", "Yes", "No");

                if (response == true)
                {
                    if (CheckIfAlreadyTapped()) return;
                    await Navigation.PushAsync(new PartnersPortalLoginPage());
                }
                else
                {
                    if (CheckIfAlreadyTapped()) return;
                    await Navigation.PopAsync();
                }
            }
        }

        private async Task<bool> DoUserLogin(string email, string password, IProgressDialog activityIndicator)
        {
            string userLoginResult = "";
            string passwordResult = "";

            // Returns false at once if another login is already filling the form.
            if (inLoggingProcess)
            {
                return false;
            }
            inLoggingProcess = true;

            // Retries once a second until the assignment returns a non-empty value or login is no
            // longer needed. JsonConvert.SerializeObject turns the email into a quoted, escaped
            // JavaScript string literal, so a"b is written as "a\"b". With non-empty input, as
            // OnAppearing requires, the assignment expression evaluates to that value.
            while ((userLoginResult == "" || userLoginResult == null) && needInitialLogin)
            {
                try
                {
                    userLoginResult = await browser.EvaluateJavaScriptAsync("document.getElementById(\"user_login\").value = " + JsonConvert.SerializeObject(email));
                    await Task.Delay(1000);

                    System.Console.WriteLine("attempt to set user login:" + userLoginResult);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Exception during user login:" + e.Message);
                    await Task.Delay(1000);
                }
            }

            // The password is filled the same way, and only after the username field has been set
            // or login is no longer needed.
            while ((passwordResult == "" || passwordResult == null) && needInitialLogin)
            {
                try
                {
                    passwordResult = await browser.EvaluateJavaScriptAsync("document.getElementById(\"user_pass\").value = " + JsonConvert.SerializeObject(password));
                    await Task.Delay(1000);

                    System.Console.WriteLine("attempt to set user password, userlogin:" + userLoginResult + " needInitialLogin:" + needInitialLogin);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Exception during password login:" + e.Message);
                    await Task.Delay(1000);
                }
            }
            // Cleared before submitting, so WebPageLoaded does not ignore the page load caused by
            // the submit.
            inLoggingProcess = false;

            // The form is submitted only when both assignments returned a value. The submit button
            // lookup is only logged, and true is returned whatever the submit call returns.
            if (userLoginResult != "" && userLoginResult != null && passwordResult != "" && passwordResult != null )
            {
                var verifySubmit = await browser.EvaluateJavaScriptAsync("document.getElementById(\"wp-submit\")");
                System.Console.WriteLine("verify submit button:" + verifySubmit);

                var result = await browser.EvaluateJavaScriptAsync("document.forms[\"loginform\"].submit()");

                System.Console.WriteLine("Submit login result:" + result + " verify user login:" + verifyUserLogin);
                return true;
            }
            System.Console.WriteLine("failed to login");
            return false;
        }

        /// <summary>
        /// Polls once a second until the user_login element is gone, for at most the 5 seconds the
        /// login redirect is given: with wrong stored credentials the field stays, and the page is
        /// then shown with the portal's login form. Returns null when the field is gone and when the
        /// page has not loaded yet.
        /// </summary>
        protected virtual async Task<string> SelectControl()
        {
            string result = null;

            if (webPageLoaded)
            {

                result = await browser.EvaluateJavaScriptAsync("document.getElementById(\"user_login\")");
                int waitedSeconds = 0;

                // Runs the first query plus at most five more, one second apart: waitedSeconds
                // passes the test at 0 to 4 and fails at 5, so a field that stays present is
                // reported after about five seconds.
                while (result != null && waitedSeconds++ < 5)
                {
                    await Task.Delay(1000);
                    result = await browser.EvaluateJavaScriptAsync("document.getElementById(\"user_login\")");
                }
            }
            return result;
        }
    }
}

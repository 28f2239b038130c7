/*
 * The main content page base, plus WebViewInfoClass, which holds a web view and a height. On each
 * appearance the page records itself in the static lastPage, applies its UseSafeArea choice on
 * Apple devices, clears the tap guard and turns keyboard shrink mode off through the device info
 * service. On the first appearance only, it adds a home toolbar item and sets the Android splash
 * background. The item is skipped if RemoveHomeButton ran earlier or NavigationClass reports the
 * parent as root. WebViewInfo and ActivateShrink are bindable properties that this page only
 * stores.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace PritaRo
{
    public class WebViewInfoClass
    {
        public WebView webViewToShrink;
        public int originalHeight;

        public WebViewInfoClass()
        {
        }
    }
    public class CustomContentPage : ContentPage
    {
        bool alreadyTapped = false;
        ToolbarItem homeButton;
        bool homeButtonToHide = false;
        /// <summary>
        /// ForMenuPage and UseWifiDongle are only stored here; UseSafeArea feeds the iOS safe-area
        /// setting in OnAppearing.
        /// </summary>
        public bool ForMenuPage = false;
        public bool? UseWifiDongle = true;
        public bool UseSafeArea = true;

        bool firstTimeAppearing = true;

        public CustomContentPage()
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
        }

        public void RemoveHomeButton()
        {
            if (ToolbarItems.Contains(homeButton))
            {
                ToolbarItems.Remove(homeButton);
            }
            homeButtonToHide = true;
        }

        public WebViewInfoClass WebViewInfo
        {
            get { return ((WebViewInfoClass)GetValue(WebViewInfoProperty)); }
            set { SetValue(WebViewInfoProperty, value); }
        }

        public static readonly BindableProperty WebViewInfoProperty = BindableProperty.Create("WebViewInfo", typeof(WebViewInfoClass), typeof(CustomContentPage));

        public bool ActivateShrink
        {
            get { return ((bool)GetValue(ActivateShrinkProperty)); }
            set { SetValue(ActivateShrinkProperty, value); }
        }

        /// <summary>
        /// Defaults to true when never set.
        /// </summary>
        public static readonly BindableProperty ActivateShrinkProperty = BindableProperty.Create("ActivateShrink", typeof(bool), typeof(CustomContentPage), true);

        /// <summary>
        /// The first call after an appearance returns false and arms the guard; later calls return
        /// true until OnAppearing or ResetTappedStatus clears it.
        /// </summary>
        public bool CheckIfAlreadyTapped()
        {
            if (alreadyTapped)
            {
                return (true);
            }
            alreadyTapped = true;
            return (false);
        }

        public void ResetTappedStatus()
        {
            alreadyTapped = false;
        }

        public bool EnableBackground
        {
            get { return (bool)GetValue(EnableBackgroundProperty); }
            set { SetValue(EnableBackgroundProperty, value); }
        }

        public static readonly BindableProperty EnableBackgroundProperty = BindableProperty.Create("EnableBackground", typeof(Boolean), typeof(CustomContentPage), true);

        /// <summary>
        /// Static, so it is shared by every CustomContentPage and holds whichever instance appeared
        /// most recently; it stays null until one appears.
        /// </summary>
        public static Page lastPage = null;


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
            {
                // The field is read at each appearance, so a change takes effect the next time the
                // page appears.
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), UseSafeArea);
            }
            
            base.OnAppearing();
            lastPage = this;

            alreadyTapped = false;
            if (firstTimeAppearing)
            {

                if (homeButtonToHide == false)
                {
                    if (NavigationClass.CheckIfParentIsRoot(this) == false)
                    {
                        homeButton = new ToolbarItem(
                                "", ImagesUtility.GetImageFullPath("home"),
                                    () => { NavigationClass.GoToHomePage(this); }, ToolbarItemOrder.Primary
                     );

                        ToolbarItems.Add(homeButton);
                    }
                }

                if (Device.RuntimePlatform == "Android")
                {
                    BackgroundImageSource = ImageSource.FromFile("Drawable/splash_image.png");
                }

            }
            // Cleared after the first pass, so a later RemoveHomeButton call can only remove an
            // item that already exists.
            firstTimeAppearing = false;

            DependencyService.Get<IDeviceInfoService>().SetKeyboardShrinkMode(false);
        }

    }
}

/*
 * A content page base that sets itself up each time it appears: on Apple devices it turns on the
 * safe area, it clears the single-tap guard and it turns keyboard shrink mode off through the
 * device info service. On its first appearance only, it may add a home toolbar item that navigates
 * to the home page, and on Android it sets a splash background. RemoveHomeButton,
 * CheckIfAlreadyTapped and OnAppearing share the tapped and home-button flags, so RemoveHomeButton
 * must run before the first appearance to keep the item from being added.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace PritaRo
{
    public class CustomAllOrientationsContentPage : ContentPage
    {
        /// <summary>
        /// Set by the first CheckIfAlreadyTapped call and cleared on every appearance, so between
        /// appearances only the first check returns false.
        /// </summary>
        bool alreadyTapped = false;
        ToolbarItem homeButton;
        bool homeButtonToHide = false;

        /// <summary>
        /// Exposed as Position but stored in PageProperty, whose registered name is also Position.
        /// </summary>
        public Page Position
        {
            get { return (Page)GetValue(PageProperty); }
            set { SetValue(PageProperty, value); }
        }

        public bool EnableBackground
        {
            get { return (bool)GetValue(EnableBackgroundProperty); }
            set { SetValue(EnableBackgroundProperty, value); }
        }

        public static readonly BindableProperty PageProperty = BindableProperty.Create("Position", typeof(Page), typeof(CustomAllOrientationsContentPage));
        public static readonly BindableProperty EnableBackgroundProperty = BindableProperty.Create("EnableBackground", typeof(Boolean), typeof(CustomAllOrientationsContentPage), true);
        bool firstTimeAppearing = true;

        public CustomAllOrientationsContentPage()
        {
            NavigationPage.SetBackButtonTitle(this, "Back");
        }


        /// <summary>
        /// Returns false on the first call after an appearance and true on each later one; two
        /// quick taps give false, then true.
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

        /// <summary>
        /// Removes the item if present and sets the flag that OnAppearing reads; once the first
        /// appearance has passed, the flag changes nothing.
        /// </summary>
        public void RemoveHomeButton()
        {
            if (ToolbarItems.Contains(homeButton))
            {
                ToolbarItems.Remove(homeButton);
            }
            homeButtonToHide = true;
        }


        protected override void OnAppearing()
        {
            if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
            {
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);
            }

            base.OnAppearing();
            alreadyTapped = false;

            if (firstTimeAppearing)
            {
                // Both checks must pass: the button was not removed beforehand, and
                // NavigationClass does not report the parent as the root.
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
            firstTimeAppearing = false;

            DependencyService.Get<IDeviceInfoService>().SetKeyboardShrinkMode(false);
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}

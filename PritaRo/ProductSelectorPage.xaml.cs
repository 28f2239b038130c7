/*
 * Shows three tappable product areas (cameras, recorders, software), each with an image loaded by
 * file name. Tapping an area pushes a ProductModelSelectorPage for that category, starting at the
 * Family level and passing the same image file name the area displays. Phone-family devices that
 * report being tablets get enlarged images.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using System;
using Xamarin.Forms.Xaml;

namespace PritaRo
{
    public partial class ProductSelectorPage : CustomContentPage
    {
        bool firstTimeAppearing = true;

        public ProductSelectorPage()
        {
            InitializeComponent();

            // Each file name here is passed again to the matching tap handler, so a change to one
            // should be made in both places.
            CameraImage.Source=ImageSource.FromFile(ImagesUtility.GetImageFullPath("dome.png"));
            RecorderImage.Source = ImageSource.FromFile(ImagesUtility.GetImageFullPath("img8000.png"));
            SoftwareImage.Source=ImageSource.FromFile(ImagesUtility.GetImageFullPath("command_new.png"));

            // The recognizers go on the layouts rather than the images, so a tap anywhere in a
            // layout's area opens that category.
            var tappedCameraImageRecognizer = new TapGestureRecognizer();
            tappedCameraImageRecognizer.Tapped += RecognizerCameraImage_Tapped;
            CameraLayout.GestureRecognizers.Add(tappedCameraImageRecognizer);

            var tappedRecorderImageRecognizer = new TapGestureRecognizer();
            tappedRecorderImageRecognizer.Tapped += RecognizerRecorderImage_Tapped;
            RecorderLayout.GestureRecognizers.Add(tappedRecorderImageRecognizer);

            var tappedSoftwareImageRecognizer = new TapGestureRecognizer();
            tappedSoftwareImageRecognizer.Tapped += RecognizerSoftwareImage_Tapped;
            SoftwareLayout.GestureRecognizers.Add(tappedSoftwareImageRecognizer);

            // Only devices classed as Phone that also report being a tablet get 150x150 images;
            // all other devices keep the sizes set in XAML.
            if (DeviceUtility.DeviceFamily == DeviceFamily.Phone && DependencyService.Get<IDeviceInfoService>().IsTablet())
            {
                CameraImage.WidthRequest = 150;
                CameraImage.HeightRequest = 150;
                RecorderImage.HeightRequest = 150;
                RecorderImage.WidthRequest = 150;
                SoftwareImage.HeightRequest = 150;
                SoftwareImage.WidthRequest = 150;
            }

        }

        private async void RecognizerCameraImage_Tapped(object sender, EventArgs e)
        {
            // The page is pushed onto the navigation stack, so going back returns here.
            await Navigation.PushAsync(new ProductModelSelectorPage("Cameras",ProductCategory.Camera,ProductModelSelectorPage.ProductTypeSelection.Family, "dome.png", ""));
        }
        private async void RecognizerRecorderImage_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ProductModelSelectorPage("Recorders", ProductCategory.Recorder, ProductModelSelectorPage.ProductTypeSelection.Family,"img8000.png",""));

        }

        private async void RecognizerSoftwareImage_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ProductModelSelectorPage("Software", ProductCategory.Software, ProductModelSelectorPage.ProductTypeSelection.Family, "command_new.png", ""));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This is set on every appearance, so after the first OnAppearing it stays false.
            firstTimeAppearing = false;
        }
    }
}

/*
 * Builds a vehicle asset report form: two serial numbers that can be filled by QR scan, typed bus,
 * ticket and sender fields, notes, up to three camera photos, and the device position shown on a
 * map. On its first successful appearance the page checks that a product is selected, requests
 * camera, location and (below Android 13) storage permissions, and scales control sizes and fonts
 * by platform and form factor. It then tries up to three times to get a position. The photo tap
 * handlers fill the stream fields and OnAppearing fills the position field. The toolbar email
 * command reads those fields to have a platform service write a PDF, then hands that PDF to an
 * email composer.
 */
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using System.IO;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Messaging;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using PdfSharpCore.Drawing;
using static PritaRo.DeviceUtility;
using Xamarin.Essentials;

namespace PritaRo
{   
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MobileAssetTracking : CustomContentPage
    {
        /// <summary>
        /// One loading dialog is created lazily and shared by the email command and the location
        /// loop, which retitle and reshow it rather than create another.
        /// </summary>
        IProgressDialog activityIndicator = null;
        /// <summary>
        /// Set by the location loop in OnAppearing and read by the email command; null when no fix
        /// was obtained.
        /// </summary>
        Plugin.Geolocator.Abstractions.Position position = null;
        /// <summary>
        /// Photo streams for the three image slots, each set by its slot's tap handler and passed
        /// in slot order to SavePdf; a slot with no photo passes null.
        /// </summary>
        Stream stream1; Stream stream2; Stream stream3;
        System.Threading.CancellationTokenSource cancelsource = null;

        public MobileAssetTracking()
        {
            InitializeComponent();

            // Email toolbar button: writes the PDF off the UI thread, then offers it as an email
            // attachment by a different route on Android than elsewhere.
            ToolbarItem tb = new ToolbarItem()
            {
                IconImageSource = ImagesUtility.GetImageFullPath("email"),
                Priority = 1,
                Order = ToolbarItemOrder.Primary,
                Command = new Command(async obj =>
                {
                    // Field values in the fixed order NVR, caddy, bus, ticket, sent by, notes;
                    // null texts become "" so SavePdf always receives six strings.
                    List<string> parameters = new List<string>();
                    parameters.Add(NVREntry.Text == null ? "" : NVREntry.Text);
                    parameters.Add(CaddyEntry.Text == null ? "" : CaddyEntry.Text);
                    parameters.Add(BusNumberEntry.Text == null ? "" : BusNumberEntry.Text);
                    parameters.Add(TicketNumberEntry.Text == null ? "" : TicketNumberEntry.Text);
                    parameters.Add(SentByEntry.Text == null ? "" : SentByEntry.Text);
                    parameters.Add(NotesEditor.Text == null ? "" : NotesEditor.Text);
                    // Stays null here and is passed to SavePdf as it is.
                    object screenshotImage = null;

                    if (activityIndicator == null)
                        activityIndicator = UserDialogs.Instance.Loading("Preparing Email...");
                    else
                    {
                        activityIndicator.Title = "Preparing Email...";
                        activityIndicator.Show();
                    }

                    string pdfPath = "";
                    // Task.Run keeps PDF writing off the UI thread; pdfPath is read only after the
                    // await, so it holds the service's result by then.
                    await Task.Run(() =>
                    {
                        // Without a fix stored by OnAppearing the position is 0, 0.
                        pdfPath = DependencyService.Get<IStreamService>().SavePdf(stream1, stream2, stream3, "file.pdf", position?.Latitude ?? 0, position?.Longitude ?? 0, parameters.ToArray(), screenshotImage);
                    });

                    activityIndicator.Hide();

                    // Subject example: bus "12" and NVR "A7" give "Mobile Asset Tracking - Bus #:
                    // 12 - NVR Serial #: A7"; a null text leaves nothing after that colon.
                    string email = "Mobile Asset Tracking - Bus #: " + BusNumberEntry.Text + " - NVR Serial #: " + NVREntry.Text;

                    if (DeviceUtility.DeviceFamily == DeviceFamily.Android)
                    {
                        // An empty path means no PDF was produced, so no email is offered.
                        if (pdfPath != "")
                        {
                            // Android does not send here: the service returns a mail object that
                            // is stored in App together with a type string; a null result leaves
                            // App unchanged.
                            object mailIntent = DependencyService.Get<IStreamService>().OpenEmail(pdfPath, "", email, "");
                            if (mailIntent != null)
                            {
                                App.targetUri = mailIntent;
                                App.targetType = "plain/text";
                            }
                        }
                    }
                    else
                    {
                        if (pdfPath != "")
                        {
                            try
                            {
                                // On other platforms the messenger composes the message only when
                                // the device reports it can send mail; otherwise the command does
                                // nothing more, and an exception ends it without a message.
                                var emailMessenger = CrossMessaging.Current.EmailMessenger;
                                if (emailMessenger.CanSendEmail)
                                {
                                    var email1 = new EmailMessageBuilder()
                                        .Subject(email)
                                        .Body("")
                                        .WithAttachment(pdfPath, "application/pdf")
                                        .Build();
                                    emailMessenger.SendEmail(email1);
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                    }
                })
            };

            ToolbarItems.Add(tb);

            // Each image and its label share one handler, so tapping either one opens the camera
            // for that slot.
            TapGestureRecognizer recognizerImage1 = new TapGestureRecognizer();
            recognizerImage1.Tapped += recognizerImage1_Tapped;
            Image1.GestureRecognizers.Add(recognizerImage1);
            TapGestureRecognizer recognizerImage1Label = new TapGestureRecognizer();
            recognizerImage1Label.Tapped += recognizerImage1_Tapped;
            Image1Label.GestureRecognizers.Add(recognizerImage1Label);

            TapGestureRecognizer recognizerImage2 = new TapGestureRecognizer();
            recognizerImage2.Tapped += recognizerImage2_Tapped;
            Image2.GestureRecognizers.Add(recognizerImage2);
            TapGestureRecognizer recognizerImage2Label = new TapGestureRecognizer();
            recognizerImage2Label.Tapped += recognizerImage2_Tapped;
            Image2Label.GestureRecognizers.Add(recognizerImage2Label);

            TapGestureRecognizer recognizerImage3 = new TapGestureRecognizer();
            recognizerImage3.Tapped += recognizerImage3_Tapped;
            Image3.GestureRecognizers.Add(recognizerImage3);
            TapGestureRecognizer recognizerImage3Label = new TapGestureRecognizer();
            recognizerImage3Label.Tapped += recognizerImage3_Tapped;
            Image3Label.GestureRecognizers.Add(recognizerImage3Label);

            // The popup is made visible at opacity 0 first, so the 500 ms fade from 0 to 1 is seen
            // instead of a sudden jump.
            NotesButton.Clicked += (sender, e) =>
            {
                PopupLayout.Opacity = 0;
                PopupLayout.IsVisible = true;

                this.Animate("animation", d =>
                {
                    PopupLayout.Opacity = d;
                }, 0, 1, rate: 1, length: 500);
            };

            // Fades from 1 to 0 over 500 ms and hides the layout only in finished, so it stays on
            // screen for the whole fade.
            NotesOKButton.Clicked += (sender, e) =>
            {
                PopupLayout.Opacity = 1;

                this.Animate("animation", d =>
                {
                    PopupLayout.Opacity = d;
                }, 1, 0, rate: 1, length: 500, finished: (a, b) => { PopupLayout.IsVisible = false; });
            };

            // A failed scan yields "", which clears the entry; a successful scan overwrites
            // whatever was typed.
            ScanCaddyButton.Clicked += async (sender, e) =>
            {
                string value = "";
                try
                {
                    value = await DependencyService.Get<IQRCodeScanService>().ScanAsync();
                }
                catch (Exception ex)
                {
                    value = "";
                }
                CaddyEntry.Text = value;
            };

            // Same as the caddy scan, but fills the NVR entry.
            ScanNVRButton.Clicked += async (sender, e) =>
            {
                string value = "";
                try
                {
                    value = await DependencyService.Get<IQRCodeScanService>().ScanAsync();
                }
                catch (Exception ex)
                {
                    value = "";
                }
                NVREntry.Text = value;
            };
        }

        /// <summary>
        /// Builds a static map image URL centred on and marked at one point; for example (10.5,
        /// 20.25, 640, 480) gives size=640x480 and center=10.5,20.25.
        /// </summary>
        public string getMapUrl(double lat, double lon, int width, int height)
        {
            // The invariant culture keeps a decimal point, so the URL reads back two numbers.
            string coordinates = lat.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + lon.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return "http://maps.googleapis.com/maps/api/staticmap?&zoom=16&size=" + width.ToString() +
                "x" + height.ToString() + "&maptype=roadmap&sensor=true&center=" + coordinates + "&markers=color:black|" + coordinates;
        }

        bool firstTimeMap = true;
        bool firstTimeAppearing = true;

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // An empty product family means no product was chosen; the page warns and pops itself
            // before any setup, so firstTimeAppearing stays true.
            if (App.SelectedProductType.family == "")
            {
                await DisplayAlert("Warning", "To access " + Title + " you need to select a RideSafe product from the main home page.", "OK");
                await Navigation.PopAsync();
                return;
            }

            // One-time sizing and permission setup. Heights come from entries that are already
            // laid out; for example, an entry 40 high on an Apple tablet makes every entry and
            // button request 60.
            if (firstTimeAppearing)
            {
                if (DependencyService.Get<IDeviceInfoService>().IsTablet() && DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                {
                    double width = NVREntry.Height;
                    NVREntry.HeightRequest = width * 1.5;
                    CaddyEntry.HeightRequest = width * 1.5;
                    BusNumberEntry.HeightRequest = width * 1.5;
                    TicketNumberEntry.HeightRequest = width * 1.5;
                    SentByEntry.HeightRequest = width * 1.5;

                    ScanCaddyButton.HeightRequest = width * 1.5;
                    ScanNVRButton.HeightRequest = width * 1.5;
                    NotesButton.HeightRequest = width * 1.5;
            }
                else
                {
                    // Otherwise each button only matches the current height of its paired entry.
                    ScanNVRButton.HeightRequest = NVREntry.Height;
                    ScanCaddyButton.HeightRequest = CaddyEntry.Height;
                    NotesButton.HeightRequest = SentByEntry.Height;
                }


                // Android 13 and later leave out the storage request; other platforms and older
                // Android versions ask for all three permissions.
                PermissionType[] permissions = { PermissionType.camera, PermissionType.storage, PermissionType.location };
                if (DeviceInfo.Platform == DevicePlatform.Android && DeviceInfo.Version.Major >= 13)
                {
                    permissions = new [] { PermissionType.camera, PermissionType.location };
                }
                // A refusal pops the page before firstTimeAppearing is cleared, so this setup
                // would run again on a later appearance of the same instance.
                if (!await RequestPermissionClass.RequestPermission(permissions, this))
                {
                    await Navigation.PopAsync();
                    return;
                }

                // Apple phones set every label to 70 percent of the bus label's size (20 becomes
                // 14), and Apple tablets multiply it and the button fonts by 1.5. Non-Apple phones
                // halve the button fonts, and non-Apple tablets keep the defaults. All labels take
                // the bus label's scaled size, not a scaled copy of their own.
                if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                {
                    if (!DependencyService.Get<IDeviceInfoService>().IsTablet())
                    {
                        double fontSize = BusLabel.FontSize;
                        fontSize *= 0.7;
                        BusLabel.FontSize = fontSize;
                        NVRSerialLabel.FontSize = fontSize;
                        SentByLabel.FontSize = fontSize;
                        TicketNumberLabel.FontSize = fontSize;
                        CaddySerialLabel.FontSize = fontSize;
                        
                    }
                    else
                    {
                        double fontSize = BusLabel.FontSize;
                        fontSize *= 1.5;
                        BusLabel.FontSize = fontSize;
                        NVRSerialLabel.FontSize = fontSize;
                        SentByLabel.FontSize = fontSize;
                        TicketNumberLabel.FontSize = fontSize;
                        CaddySerialLabel.FontSize = fontSize;
                        ScanNVRButton.FontSize = ScanNVRButton.FontSize * 1.5;
                        ScanCaddyButton.FontSize = ScanCaddyButton.FontSize * 1.5;
                        NotesButton.FontSize = NotesButton.FontSize * 1.5;
                    }
                }
                else
                {
                    if (!DependencyService.Get<IDeviceInfoService>().IsTablet())
                    {
                        ScanNVRButton.FontSize = ScanNVRButton.FontSize * 0.5;
                        ScanCaddyButton.FontSize = ScanCaddyButton.FontSize * 0.5;
                        NotesButton.FontSize = NotesButton.FontSize * 0.5;
                    }
                }
                // Apple tablets widen the notes spacing and padding and make OK half the NVR scan
                // button's width. Elsewhere OK matches that button's width and the ticket entry's
                // height, and the editor takes the ticket entry's width and twice its height (40
                // gives 80).
                if (DeviceUtility.DeviceFamily == DeviceFamily.Apple && DependencyService.Get<IDeviceInfoService>().IsTablet())
                {
                    NotesLayout.Spacing = 10;
                    NotesEditor.FontSize = NotesEditor.FontSize * 1.5;
                    NotesLayout.Padding = new Thickness(10, 20, 10, 20);
                    NotesOKButton.VerticalOptions = LayoutOptions.Fill;
                    NotesOKButton.WidthRequest = ScanNVRButton.Width / 2;
                    NotesLabel.VerticalOptions = LayoutOptions.Fill;
                }
                else
                {
                    double width = ScanNVRButton.Width;
                    NotesOKButton.WidthRequest = width;
                    NotesOKButton.HeightRequest = TicketNumberEntry.Height;
                    width = TicketNumberEntry.Width;
                    double height = TicketNumberEntry.Height * 2;
                    NotesEditor.WidthRequest = width;
                    NotesEditor.HeightRequest = height;
                }

                // The notice is shown once per page instance, at the end of the first completed
                // setup.
                await DisplayAlert("Note", "GURU Mobile Asset Tracking is an asset tracking and reporting tool. " +
                    "Contoso Ltd. makes no representations regarding the accuracy of any data collected or the routing and security of such data", "OK");
            }
            // Reached only when neither early return fired, so later appearances skip the sizing
            // block, which would otherwise scale fonts again each time.
            firstTimeAppearing = false;

            // firstTimeMap is cleared before any attempt, so a failed or cancelled run is not
            // repeated when the page reappears; the cancel message tells the user to reopen the
            // page instead.
            if (firstTimeMap)
            {
                firstTimeMap = false;
                bool error = false;

                // Up to three attempts, each one asking whether to retry after a failure. Pressing
                // Retry after the third failure ends the loop with error still true, which shows
                // "Too many retries". Cancel sets error to false, so only the cancel message is
                // shown.
                int loop = 0;
                while (loop < 3)
                {
                    error = false;
                    string progressString = "Loading coordinates...";
                    if (activityIndicator == null)
                        activityIndicator = UserDialogs.Instance.Loading(progressString);
                    else
                    {
                        activityIndicator.Title = progressString;
                        activityIndicator.Show();
                    }
                    try
                    {
                        var locator = CrossGeolocator.Current;
                        // Asks for a desired accuracy of 50 and waits up to 15 seconds. Any
                        // exception counts as a failed attempt by clearing position.
                        locator.DesiredAccuracy = 50;

                        Plugin.Geolocator.Abstractions.Position pos = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(15000), null, false);
                        position = pos;
                    }
                    catch (Exception ex) { position = null; }
                    // The dialog is hidden before any alert or map is shown, on success and on
                    // failure alike.
                    activityIndicator.Hide();

                    // A map is created only on success, and success breaks the loop, so at most
                    // one map is added to layoutMap per page instance.
                    if (position != null)
                    {
                        var MainMap = new Xamarin.Forms.Maps.Map()
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Opacity = 0
                        };
                        layoutMap.Children.Add(MainMap);
                        // The map starts transparent and fades in over one second, and only then
                        // is it moved to a 0.5 km radius around the fix.
                        await MainMap.FadeTo(1, 1000);
                        MainMap.MoveToRegion(MapSpan.FromCenterAndRadius(
                            new Xamarin.Forms.Maps.Position(position.Latitude, position.Longitude), Distance.FromKilometers(0.5)));

                        var pin = new Xamarin.Forms.Maps.Pin()
                        {
                            Label = "Current Position",
                            Position = new Xamarin.Forms.Maps.Position(position.Latitude, position.Longitude)
                        };

                        MainMap.Pins.Add(pin);
                    }
                    else
                        error = true;

                    if (!error)
                        break;
                    if (!await DisplayAlert("Error While Getting Coordinates", "Please verify location service status and retry", "Retry", "Cancel"))
                    {
                        await DisplayAlert("Coordinates Loading Cancelled", "To retry getting the location, please close and reopen this page", "OK");
                        error = false;
                        break;
                    }

                    loop++;
                }

                if (error)
                {
                    await DisplayAlert("Error While Getting Coordinates", "Too many retries", "OK");
                }
            }
        }

        /// <summary>
        /// Camera slot 2. A failed capture, or a null result, leaves the slot's stream and picture
        /// as they were.
        /// </summary>
        private async void recognizerImage2_Tapped(object sender, EventArgs e)
        {
            MediaFile file = null;
            try
            {
                file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = "MobileAssetTracking",
                    Name = "image2.jpg",
                    SaveToAlbum = false
                });
                    
                
            }
            catch (Exception ex)
            {
                file = null;
            }

            if (file != null)
            {
                // The stream kept for the PDF is opened from the captured file, and a retake
                // replaces it. The picture prefers the rotated copy from RotateImageIfNeeded. An
                // empty path falls back to a factory that opens a new stream from the original
                // file each time the image loads.
                stream2 = file.GetStream();
                string correctedPath = DependencyService.Get<IPicturesService>().RotateImageIfNeeded(file.Path, "image2.jpg");
                if (correctedPath != "")
                    Image2.Source = ImageSource.FromFile(correctedPath);
                else
                    Image2.Source = ImageSource.FromStream(() =>
                    {
                        return file.GetStream();
                    });
                // The label change shows that a photo is set; tapping again retakes it and
                // replaces stream2.
                Image2Label.Text = "Tap to Edit Image";

            }
        }
        /// <summary>
        /// Camera slot 3, handled like slot 2 but with image3.jpg and stream3.
        /// </summary>
        private async void recognizerImage3_Tapped(object sender, EventArgs e )
        {
            MediaFile file = null;
            try
            {
                file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = "MobileAssetTracking",
                    Name = "image3.jpg",
                    SaveToAlbum = false
                });


     
            }
            catch (Exception ex)
            {
                file = null;
            }

            if (file != null)
            {
                stream3 = file.GetStream();
                string correctedPath = DependencyService.Get<IPicturesService>().RotateImageIfNeeded(file.Path, "image3.jpg");
                if (correctedPath != "")
                    Image3.Source = ImageSource.FromFile(correctedPath);
                else
                    Image3.Source = ImageSource.FromStream(() =>
                    {
                        return file.GetStream();
                    });
                Image3Label.Text = "Tap to Edit Image";

            }
        }

        /// <summary>
        /// Camera slot 1 initializes CrossMedia before capturing and logs failures and the image
        /// path to the console; it otherwise matches the other slots and fills stream1.
        /// </summary>
        private async void recognizerImage1_Tapped(object sender, EventArgs e)
        {
            MediaFile file = null;
            
            try
            {
                await CrossMedia.Current.Initialize();
                file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = "MobileAssetTracking",
                    Name = "image1.jpg",
                    SaveToAlbum = false
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception while taking photo:" + ex.Message);
                file = null;
            }

            if (file != null)
            {
                // As in the other slots, this stream is what SavePdf receives for the first image,
                // while the displayed picture may come from the rotated copy.
                stream1 = file.GetStream();
                string correctedPath = DependencyService.Get<IPicturesService>().RotateImageIfNeeded(file.Path, "image1.jpg");
                if (correctedPath != "")
                {
                    Console.WriteLine("Image path name:" + correctedPath);
                    Image1.Source = ImageSource.FromFile(correctedPath);
                }
                else
                    Image1.Source = ImageSource.FromStream(() =>
                    {
                        return file.GetStream();
                    });
                Image1Label.Text = "Tap to Edit Image";

            }
        }
    }
}

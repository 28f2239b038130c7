/*
 * Runs a page that gathers an audit report: up to three camera photos, the device's position with
 * a reverse-geocoded address, location and notes text, and a DHCP toggle. It then builds a PDF
 * through AuditUtilities.CreateReport and either previews it or attaches it to an email. The tap
 * handlers store each photo's stream in stream1–stream3, and OnAppearing stores the coordinates in
 * latitude/longitude and the geocoded address in the entries. CreateDoc reads all of these when
 * either button is pressed. OnAppearing does its layout setup and its location lookup only on the
 * first appearance, and the loading dialog is shared between CreateDoc and that lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.IO;
using System.Reflection;
using Plugin.Geolocator;
using Xamarin.Forms.Maps;
using PritaRo.SourceCode.AuditReport;

namespace PritaRo
{
    public partial class AuditReportMain : CustomContentPage
    {

        /// <summary>
        /// Loading dialog created by whichever of CreateDoc or the location loop runs first; after
        /// that it is re-titled and shown again instead of being created anew.
        /// </summary>
        Acr.UserDialogs.IProgressDialog activityIndicator;
        /// <summary>
        /// Coordinates of the last position found; they stay 0 when no position was obtained, so
        /// CreateDoc then writes 0,0 into the report and the map request.
        /// </summary>
        double latitude = 0;
        double longitude = 0;
        /// <summary>
        /// Holds the result of each location attempt across the try/catch in OnAppearing; it is
        /// cleared on failure so an earlier attempt's position is not reused.
        /// </summary>
        Plugin.Geolocator.Abstractions.Position position = null;
        /// <summary>
        /// Photo streams, null until the matching picture is taken and replaced by every new photo;
        /// CreateDoc hands them to ImageForPdf.
        /// </summary>
        Stream stream1 = null;
        Stream stream2 = null;
        Stream stream3 = null;
        CancellationTokenSource cancelsource = null;
        /// <summary>
        /// Created anew each time a position is found, just before reverse geocoding.
        /// </summary>
        Geocoder geocoder = null;

        /// <summary>
        /// Builds the PDF from the page's current state on a background thread and returns the file
        /// size as Item1 and its path as Item2; both button handlers in the constructor call it.
        /// </summary>
        async Task<Tuple<int, string>> CreateDoc(string nvrSeries)
        {
            if (activityIndicator == null)
            {
                activityIndicator = Acr.UserDialogs.UserDialogs.Instance.Loading("Preparing Report...", null, null, true, null);
            }
            else
            {
                activityIndicator.Title = "Preparing Report...";
                activityIndicator.Show();
            }

            //load now the logo stream
            var assembly = typeof(AuditReportMain).GetTypeInfo().Assembly;
            byte[] buffer = null;
            // Reads the embedded logo image into a byte array sized to the resource stream's
            // length; CreateReport receives it as the logo buffer.
            using (Stream stream = assembly.GetManifestResourceStream("PritaRo.DataFiles.Images.logo_for_doc.jpg"))
            {
                long length = stream.Length;
                buffer = new byte[length];
                stream.Read(buffer, 0, (int)length);
            }

            // Written through CreateReport's out parameters inside the Task.Run lambda and read
            // once the await completes.
            string path = "";
            int size = 0;
            await Task.Run(() =>
            {

                // The shared report description from AuditUtilities; its image and location parts
                // are rebuilt here on every call, so a second report reflects the latest photos
                // and fields.
                AuditUtilities.ForPdfDocument pdfDocumentInfo = AuditUtilities.pdfDocumentInfo;

                pdfDocumentInfo.imagesInfo = new AuditUtilities.ForImages();

                pdfDocumentInfo.imagesInfo.firstImage = DependencyService.Get<IStreamService>().ImageForPdf(stream1);
                pdfDocumentInfo.imagesInfo.secondImage = DependencyService.Get<IStreamService>().ImageForPdf(stream2);
                pdfDocumentInfo.imagesInfo.thirdImage = DependencyService.Get<IStreamService>().ImageForPdf(stream3);

                pdfDocumentInfo.locationInfo = new AuditUtilities.ForLocation();

                pdfDocumentInfo.locationInfo.latitude = latitude;
                pdfDocumentInfo.locationInfo.longitude = longitude;

                // Notes and location fall back to "" when null. The address parts fall back to the
                // entry's AndroidHint, which on Apple holds the geocoded value, because
                // OnAppearing fills hints there rather than Text; an untouched City entry on Apple
                // therefore yields the geocoded city.
                pdfDocumentInfo.locationInfo.notes = NotesEditor.Text == null ? "" : NotesEditor.Text;

                pdfDocumentInfo.locationInfo.location = LocationEntry.Text == null ? "" : LocationEntry.Text;
                pdfDocumentInfo.locationInfo.address = AddressEntry.Text == null ? AddressEntry.AndroidHint : AddressEntry.Text;
                pdfDocumentInfo.locationInfo.city = CityEntry.Text == null ? CityEntry.AndroidHint : CityEntry.Text;
                pdfDocumentInfo.locationInfo.country = CountryEntry.Text == null ? CountryEntry.AndroidHint : CountryEntry.Text;
                pdfDocumentInfo.locationInfo.zip = ZipEntry.Text == null ? ZipEntry.AndroidHint : ZipEntry.Text;
                pdfDocumentInfo.locationInfo.state = StateEntry.Text == null ? StateEntry.AndroidHint : StateEntry.Text;
                try
                {
                    // Only on Apple is a 300x200 static map image fetched for the current
                    // coordinates. A null result leaves map at its default, and any exception sets
                    // it to null, so the report is still produced without a map.
                    if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                    {
                        var mapData = DependencyService.Get<IStreamService>().HttpGet(getMapUrl(latitude, longitude, 300, 200), "", "", "", "", 15000, true, "", "", false);
                        if (mapData != null)
                        {
                            pdfDocumentInfo.locationInfo.map = (byte[])mapData;
                        }
                    }
                    else
                    {
                        pdfDocumentInfo.locationInfo.map = null;
                    }
                }
                catch (Exception ex)
                {
                    pdfDocumentInfo.locationInfo.map = null;
                }


                string username = "";
                string password = "";
                string createdBy = "";
                // Only createdBy is passed on to the report; the returned username and password
                // are not used here.
                DatabaseHandler.PartnersPortalCredentialsHandler.GetUserCredentials(out username, out password, out createdBy);

                // Passes the inverted DHCP toggle: with the toggle on (the default set in
                // OnAppearing) the argument is false.
                AuditUtilities.CreateReport(pdfDocumentInfo, buffer, out path, out size, createdBy, nvrSeries, true, DHCPRadioButton.IsNotToggled);
            });

            // Reached only when the background work finishes without throwing.
            activityIndicator.Hide();

            return new Tuple<int, string>(size, path);
        }

        /// <summary>
        /// One-time flags for OnAppearing. Both are cleared on the first appearance, so the layout
        /// setup and the location lookup never repeat while this page instance lives.
        /// </summary>
        bool firstTimeAppearing = true;
        bool firstTimeMap = true;

        /// <summary>
        /// nvrSeries picks the label text and is passed to every report this page builds.
        /// </summary>
        public AuditReportMain(string nvrSeries)
        {

            InitializeComponent();

            // The label becomes "Vehicle #" unless the series contains "8000" or "9000", or,
            // ignoring case, "x-series" or "el series". For example, "4000" switches the label,
            // while "X-Series 2" keeps it.
            if ((!nvrSeries.Contains("8000")) && (!nvrSeries.Contains("9000")) &&
                (!nvrSeries.ToLower().Contains("x-series")) && (!nvrSeries.ToLower().Contains("el series")))
            {
                LocationLabel.Text = "Vehicle #";
            }

            // Preview: on Apple the PDF is opened through the device service and handed to App
            // through its static targetUri/targetType; elsewhere it is shown in GenericWebPagePdf.
            ReviewReport.Clicked += async (object sender, EventArgs e) =>
            {
                var docInfo = await CreateDoc(nvrSeries);

                // Half-second pause after the loading dialog hides, before the PDF is opened.
                await Task.Delay(500);

                if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                {
                    var document = DependencyService.Get<IDeviceInfoService>().OpenPdfDocument(docInfo.Item2);

                    if (document != null)
                    {
                        App.targetUri = document;
                        App.targetType = "application/pdf";
                    }
                }
                else
                {
                    await Navigation.PushAsync(new GenericWebPagePdf() { pdfPath = docInfo.Item2, EnableBackground = false });
                }
            };

            // Send: builds the PDF, asks for confirmation when it is large, then opens an email
            // with the PDF attached.
            SendReportButton.Clicked += async (object sender, EventArgs e) =>
            {
                var path = "";

                var docInfo = await CreateDoc(nvrSeries);
                int size = docInfo.Item1;
                path = docInfo.Item2;

                bool cancel = false;
                // The threshold is 5,248,000 bytes. The shown size uses integer division by
                // 1,048,576, so a 6,000,000-byte file is reported as "5MBytes", as is any file
                // just over the threshold.
                if (size > 5248000)
                {
                    if (!await DisplayAlert("Big Attachement", "File to be attached - size: " + (size / 1048576).ToString() + "MBytes - Do you want to continue?", "Yes", "No"))
                    {
                        cancel = true;
                    }
                }


                if (!cancel)
                {
                    string serial = "";
                    // Any exception while reading the serial leaves it empty, and the subject
                    // stays plain "Audit Report".
                    try
                    {
                        serial = AuditUtilities.pdfDocumentInfo.deviceInfo.serial;
                    }
                    catch (Exception e2)
                    {
                        serial = "";
                    }

                    string subject = "Audit Report";
                    if (serial != "")
                    {
                        subject = "Audit Report - Recorder S/N: " + serial;
                    }

                    if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                    {
                        object email = null;

                        // An empty path means no email is attempted, and the user sees the
                        // settings error below.
                        if (path != "")
                        {
                            email = DependencyService.Get<IStreamService>().OpenEmail(path, "", subject, "");
                        }
                        if (email == null)
                        {
                            await DisplayAlert("Error While Creating Email", "Please verify the email account settings on your device", "OK");
                        }
                        else
                        {
                            App.targetUri = email;
                            App.targetType = "plain/text";
                        }
                    }
                    else
                    {
                        // Non-Apple: the messaging plugin builds an email with an empty body and
                        // the PDF attached; a device without an email account gets a warning
                        // instead.
                        try
                        {
                            var emailMessenger = Plugin.Messaging.CrossMessaging.Current.EmailMessenger;
                            if (emailMessenger.CanSendEmail)
                            {
                                var emailBuild = new Plugin.Messaging.EmailMessageBuilder()
                                .Subject(subject)
                                .Body("")
                                .WithAttachment(path, "application/pdf");

                                var email = emailBuild.Build();

                                // Send the email
                                emailMessenger.SendEmail(email);
                            }
                            else
                            {
                                await DisplayAlert("Warning", "Please verify that you have an email account setup on your device", "OK");
                            }
                        }
                        catch (Exception e2)
                        {
                            // Any exception while building or sending shows the same message as
                            // the Apple failure path.
                            await DisplayAlert("Error While Creating Email", "Please verify the email account settings on your device", "OK");
                        }
                    }
                }

            };

        }


        /// <summary>
        /// Start index of each regex match of subString in sourceString, evaluated lazily. The
        /// argument is a regex pattern, not literal text; the callers pass "\n" and ",", which have
        /// no special meaning, so counting the result counts those characters.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<int> IndexOfAll(string sourceString, string subString)
        {
            return from System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(sourceString, subString)
                   select m.Index;
        }

        /// <summary>
        /// Builds a static map request centred on lat,lon with one marker at the same point.
        /// The coordinates are written with the invariant culture, so the decimal separator is
        /// always a point.
        /// </summary>
        public string getMapUrl(double lat, double lon, int width, int height)
        {
            var coords = lat.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + lon.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Called by CreateDoc with 300x200 for the Apple-only map image; center and marker
            // share the same coordinate text, so the pin sits at the middle of the image.
            string uri = "http://maps.googleapis.com/maps/api/staticmap?" +
            "&zoom=16" +
            "&size=" + width.ToString() + "x" + height.ToString() +
            "&maptype=roadmap" +
            "&sensor=true" +
            "&center=" + coords +
            "&markers=color:black|" + coords;

            return uri;
        }

        /// <summary>
        /// Same flow as the image 1 handler, for the second photo: a cancelled or failed capture
        /// leaves the earlier photo, stream and label untouched.
        /// </summary>
        async void recognizerImage2_Tapped(object sender, EventArgs e)
        {
            MediaFile file = null;

            try
            {
                file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                {
                    Directory = "MobileAssetTracking",
                    Name = "image2.jpg"
                });
            }
            catch (Exception e1)
            {
                file = null;
            }

            if (file != null)
            {
                stream2 = file.GetStream();

                // The preview prefers the corrected copy returned by RotateImageIfNeeded; an empty
                // path means no copy was made, so the original file is shown.
                var path = DependencyService.Get<IPicturesService>().RotateImageIfNeeded(file.Path, "image2.jpg");
                if (path != "")
                {
                    Image2.Source = ImageSource.FromFile(path);
                }
                else
                {
                    // The factory opens a fresh stream each time the image loads, so the preview
                    // does not consume stream2, which is kept for the PDF.
                    Image2.Source = ImageSource.FromStream(() => file.GetStream());
                }

                if (stream2 != null)
                {
                    // On Apple the stored stream is replaced by the rotated one, so the PDF gets
                    // the corrected orientation while other platforms keep the camera stream.
                    if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                    {
                        stream2 = DependencyService.Get<IPicturesService>().RotateImage(stream2);
                    }
                }

                Image2Label.Text = "Tap to Edit Image";
            }
        }

        /// <summary>
        /// Same flow as the image 1 handler, for the third photo, storing stream3 and updating
        /// Image3 and its label.
        /// </summary>
        async void recognizerImage3_Tapped(object sender, EventArgs e)
        {
            MediaFile file = null;

            try
            {
                file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                {
                    Directory = "MobileAssetTracking",
                    Name = "image3.jpg"
                });
            }
            catch (Exception e1)
            {
                file = null;
            }

            if (file != null)
            {
                stream3 = file.GetStream();

                var path = DependencyService.Get<IPicturesService>().RotateImageIfNeeded(file.Path, "image3.jpg");
                if (path != "")
                {
                    Image3.Source = ImageSource.FromFile(path);
                }
                else
                {
                    Image3.Source = ImageSource.FromStream(() => file.GetStream());
                }

                if (stream3 != null)
                {
                    if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                    {
                        stream3 = DependencyService.Get<IPicturesService>().RotateImage(stream3);
                    }
                }

                Image3Label.Text = "Tap to Edit Image";
            }
        }

        /// <summary>
        /// Tapping the first image or its label takes a photo saved as "image1.jpg" in the
        /// "MobileAssetTracking" directory. It keeps the raw stream for the PDF, shows a preview,
        /// and relabels the slot; unlike the other two handlers it also logs a capture exception.
        /// </summary>
        async void recognizerImage1_Tapped(object sender, EventArgs e)
        {
            MediaFile file = null;

            try
            {
                file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                {
                    Directory = "MobileAssetTracking",
                    Name = "image1.jpg"
                });
            }
            catch (Exception e1)
            {
                file = null;
                Console.WriteLine("Exception while calling TakePhoto " + e1.Message);
            }

            if (file != null)
            {
                stream1 = file.GetStream();

                var path = DependencyService.Get<IPicturesService>().RotateImageIfNeeded(file.Path, "image1.jpg");
                if (path != "")
                {
                    Image1.Source = ImageSource.FromFile(path);
                }
                else
                {
                    Image1.Source = ImageSource.FromStream(() => file.GetStream());
                }

                if (stream1 != null)
                {
                    if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                    {
                        stream1 = DependencyService.Get<IPicturesService>().RotateImage(stream1);
                    }
                }

                Image1Label.Text = "Tap to Edit Image";
            }
        }

        /// <summary>
        /// Runs on every appearance, but each guarded block runs only once, because its flag is
        /// cleared on entry.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (firstTimeAppearing)
            {
                // Sizes are scaled from their current values, so doing this on every appearance
                // would compound, for example 20 → 14 → 9.8; the flag prevents that.
                EnableLocationLabel.FontSize = EnableLocationLabel.FontSize * 0.7;

                firstTimeAppearing = false;

                //add image event handlers here
                var singleTapGR1 = new TapGestureRecognizer();
                // Both the image and its label open the camera. Registering once keeps a single
                // handler per view, so one tap starts one capture.
                singleTapGR1.Tapped += recognizerImage1_Tapped;
                Image1.GestureRecognizers.Add(singleTapGR1);

                var singleTapGR1Label = new TapGestureRecognizer();
                singleTapGR1Label.Tapped += recognizerImage1_Tapped;
                Image1Label.GestureRecognizers.Add(singleTapGR1Label);


                var singleTapGR2 = new TapGestureRecognizer();
                singleTapGR2.Tapped += recognizerImage2_Tapped;
                Image2.GestureRecognizers.Add(singleTapGR2);

                var singleTapGR2Label = new TapGestureRecognizer();
                singleTapGR2Label.Tapped += recognizerImage2_Tapped;
                Image2Label.GestureRecognizers.Add(singleTapGR2Label);

                var singleTapGR3 = new TapGestureRecognizer();
                singleTapGR3.Tapped += recognizerImage3_Tapped;
                Image3.GestureRecognizers.Add(singleTapGR3);

                var singleTapGR3Label = new TapGestureRecognizer();
                singleTapGR3Label.Tapped += recognizerImage3_Tapped;
                Image3Label.GestureRecognizers.Add(singleTapGR3Label);

                // Every label and entry gets 0.7 of the LocationLabel or LocationEntry size, so
                // all of them end up uniform whatever their own sizes were.
                var fontSizeEntry = LocationEntry.FontSize;
                fontSizeEntry = fontSizeEntry * 0.7;

                var labelFontSize = LocationLabel.FontSize;
                labelFontSize = labelFontSize * 0.7;

                LocationLabel.FontSize = labelFontSize;
                AddressLabel.FontSize = labelFontSize;
                CityLabel.FontSize = labelFontSize;
                CountryLabel.FontSize = labelFontSize;
                LocationEntry.FontSize = fontSizeEntry;
                AddressEntry.FontSize = fontSizeEntry;
                CityEntry.FontSize = fontSizeEntry;
                ZipEntry.FontSize = fontSizeEntry;
                CountryEntry.FontSize = fontSizeEntry;
                StateEntry.FontSize = fontSizeEntry;

                // Apple phones shrink the action buttons to 0.7 and the notes buttons to 0.5,
                // while Apple tablets keep their sizes. On every non-Apple device the action
                // buttons shrink to 0.7, tablets enlarge and pad the notes popup, and phones
                // shrink the notes buttons to 0.7.
                if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                {
                    if (!DependencyService.Get<IDeviceInfoService>().IsTablet())
                    {
                        ReviewReport.FontSize = ReviewReport.FontSize * 0.7;
                        SendReportButton.FontSize = SendReportButton.FontSize * 0.7;

                        NotesButton.FontSize = NotesButton.FontSize * 0.5;
                        NotesOKButton.FontSize = NotesOKButton.FontSize * 0.5;
                    }
                }
                else
                {
                    if (DependencyService.Get<IDeviceInfoService>().IsTablet())
                    {
                        NotesLayout.Spacing = 10;
                        NotesEditor.FontSize = NotesEditor.FontSize * 1.5;
                        NotesLayout.Padding = new Thickness(10, 20, 10, 20);
                        NotesOKButton.VerticalOptions = LayoutOptions.Fill;
                        NotesOKButton.WidthRequest = SendReportButton.Width / 2.0;
                        NotesLabel.VerticalOptions = LayoutOptions.Fill;
                    }
                    else
                    {
                        NotesButton.FontSize = NotesButton.FontSize * 0.7;
                        NotesOKButton.FontSize = NotesOKButton.FontSize * 0.7;
                    }

                    ReviewReport.FontSize = ReviewReport.FontSize * 0.7;
                    SendReportButton.FontSize = SendReportButton.FontSize * 0.7;

                }

                // On by default, so CreateDoc passes false for the DHCP argument unless the user
                // switches it off.
                DHCPRadioButton.IsToggled = true;
                if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                {
                    DHCPRadioButton.Scale = 0.6;
                }


                NotesButton.Clicked += (sender, e) =>
                {
                    // Opacity is zeroed before the popup is made visible, so it fades in from
                    // transparent over 500 ms instead of appearing fully opaque first.
                    PopupLayout.Opacity = 0d;
                    PopupLayout.IsVisible = true;

                    this.Animate("animation", (d) =>
                    {
                        PopupLayout.Opacity = d;
                    },
                    0,
                    1,
                    1,
                    500,
                    Easing.Linear,
                    null,
                    () => false);

                };

                NotesOKButton.Clicked += (sender, e) =>
                {
                    PopupLayout.Opacity = 1d;
                    // Fades from 1 to 0 over 500 ms; the popup is hidden only in the finished
                    // callback, so it stays on screen until the fade ends.
                    this.Animate("animation", (d) =>
                    {
                        PopupLayout.Opacity = d;
                    },
                    1,
                    0,
                    1,
                    500,
                    Easing.Linear,
                    (value, finished) =>
                    {
                        PopupLayout.IsVisible = false;
                    },
                    () => false);
                };

            }

            // Location lookup runs on the first appearance only; as the cancel message says, the
            // page must be reopened to try again.
            if (firstTimeMap)
            {
                firstTimeMap = false;

                bool error = false;

                bool mapCreated = false;

                // Up to three attempts. Success breaks out, and after a failure the user is asked
                // to retry. Trace: fail, Retry (loop 1), fail, Retry (loop 2), fail, Retry (loop
                // 3) leaves the loop with error still set, so "Too many retries" follows even
                // after the third Retry.
                int loop = 0;
                do
                {
                    error = false;

                    if (activityIndicator == null)
                    {
                        activityIndicator = Acr.UserDialogs.UserDialogs.Instance.Loading("Loading coordinates...", null, null, true, null);
                    }
                    else
                    {
                        activityIndicator.Title = "Loading coordinates...";
                        activityIndicator.Show();
                    }

                    try
                    {
                        var locator = CrossGeolocator.Current;
                        // Requests 50 accuracy from the geolocator and waits up to 15 seconds for
                        // a fix.
                        locator.DesiredAccuracy = 50;

                        // This local exists only inside the try; the field assignment carries the
                        // result to the checks below.
                        var position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(15000));
                        this.position = position;
                    }
                    catch (Exception e)
                    {
                        position = null;
                    }


                    if (position != null)
                    {
                        // The map is built only on Apple, and only once across retries because of
                        // mapCreated. It fades in over a second, then centers on the fix with a
                        // 0.5 km radius and one pin.
                        if ((!mapCreated) && (DeviceUtility.DeviceFamily == DeviceFamily.Apple))
                        {
                            var MainMap = new Map
                            {
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                            };
                            MainMap.Opacity = 0d;
                            layoutMap.Children.Add(MainMap);

                            await MainMap.FadeTo(1, 1000);

                            MainMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(position.Latitude, position.Longitude), Distance.FromKilometers(0.5)));

                            Pin pin = new Pin
                            {
                                Label = "Current Position",
                                Position = new Position(position.Latitude, position.Longitude),
                            };

                            MainMap.Pins.Add(pin);
                        }
                        mapCreated = true;

                        latitude = position.Latitude;
                        longitude = position.Longitude;

                        // Reverse geocoding runs off the UI thread, and the awaited Task.Run waits
                        // for the inner async lambda. A geocoding failure sets error, so the retry
                        // prompt appears even though the coordinates were kept.
                        geocoder = new Geocoder();

                        IEnumerable<string> addresses = null;
                        await Task.Run(async () =>
                        {

                            try
                            {
                                var approximateAddresses = await geocoder.GetAddressesForPositionAsync(new Position(position.Latitude, position.Longitude));
                                addresses = approximateAddresses;
                            }
                            catch (Exception e)
                            {
                                error = true;
                                addresses = null;
                            }
                        });

                        // Every path through the loop body ends in break, so only the first
                        // returned address is parsed.
                        if (addresses != null)
                        {
                            foreach (string address in addresses)
                            {
                                try
                                {
                                    var text = address;

                                    // Two or more newlines are read as "street\ncity, state
                                    // zip\ncountry" on Apple, or "street\ncity state zip\ncountry"
                                    // elsewhere. On non-Apple devices the last two words of the
                                    // second line are state and zip, and the rest is the city.
                                    if (IndexOfAll(address, "\n").ToArray().Length >= 2) //google maps style
                                    {
                                        if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                                        {
                                            // On Apple the second line is split at its first
                                            // comma: "City, ST 12345" gives city "City", and the
                                            // remainder "ST 12345" is split at spaces into state
                                            // and zip.
                                            AddressEntry.AndroidHint = text.Split('\n')[0];
                                            CityEntry.AndroidHint = text.Split('\n')[1].Split(',')[0];
                                            var tempData = text.Split('\n')[1].Split(',')[1].TrimStart();
                                            StateEntry.AndroidHint = tempData.Split(' ')[0];
                                            ZipEntry.AndroidHint = tempData.Split(' ')[1];
                                            CountryEntry.AndroidHint = text.Split('\n')[2];
                                        }
                                        else
                                        {
                                            AddressEntry.Text = text.Split('\n')[0];
                                            var cityParts = text.Split('\n')[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                            CityEntry.Text = string.Join(" ", cityParts.Take(cityParts.Length - 2)).TrimEnd(',');
                                            StateEntry.Text = cityParts[cityParts.Length - 2].Trim();
                                            ZipEntry.Text = cityParts[cityParts.Length - 1].Trim();
                                            CountryEntry.Text = text.Split('\n')[2];
                                        }

                                        break;
                                    }
                                    else if (IndexOfAll(address, ",").ToArray().Length >= 3)// apple style
                                    {
                                        if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                                        {
                                            AddressEntry.AndroidHint = text.Split(',')[0];
                                            CityEntry.AndroidHint = text.Split(',')[1];
                                            var tempData = text.Split(',')[2].TrimStart();
                                            StateEntry.AndroidHint = tempData.Split(' ')[0];
                                            ZipEntry.AndroidHint = tempData.Split(' ')[1];
                                            CountryEntry.AndroidHint = text.Split(',')[3];
                                        }
                                    }

                                    break;
                                }
                                catch
                                {
                                    break;
                                }

                            }
                        }


                        // Whatever parsing left null becomes "", so CreateDoc reads "" rather than
                        // null: the hint on Apple, and Text elsewhere.
                        if (DeviceUtility.DeviceFamily == DeviceFamily.Apple)
                        {

                            if (AddressEntry.AndroidHint == null)
                                AddressEntry.AndroidHint = "";
                            if (CityEntry.AndroidHint == null)
                                CityEntry.AndroidHint = "";
                            if (StateEntry.AndroidHint == null)
                                StateEntry.AndroidHint = "";
                            if (ZipEntry.AndroidHint == null)
                                ZipEntry.AndroidHint = "";
                            if (CountryEntry.AndroidHint == null)
                                CountryEntry.AndroidHint = "";
                        }
                        else
                        {
                            if (AddressEntry.Text == null)
                                AddressEntry.Text = "";
                            if (CityEntry.Text == null)
                                CityEntry.Text = "";
                            if (StateEntry.Text == null)
                                StateEntry.Text = "";
                            if (ZipEntry.Text == null)
                                ZipEntry.Text = "";
                            if (CountryEntry.Text == null)
                                CountryEntry.Text = "";
                        }
                    }
                    else
                    {
                        // No position counts as a failure and leads to the retry prompt below.
                        error = true;
                    }

                    // Hidden before any alert so the dialog does not cover the prompt.
                    activityIndicator.Hide();

                    if (!error)
                    {
                        break;
                    }

                    if (!(await DisplayAlert("Error While Getting Coordinates", "Please verify location service status and retry", "Retry", "Cancel")))
                    {
                        await DisplayAlert("Coordinates Loading Cancelled", "To retry getting the location, please close and reopen this page", "OK");

                        // Clearing error here keeps the "Too many retries" alert from following a
                        // user's cancel.
                        error = false;
                        break;
                    }

                    loop++;

                } while (loop < 3);

                // Reached with error still set only when all three attempts failed and Retry was
                // chosen each time.
                if (error)
                {
                    await DisplayAlert("Error While Getting Coordinates", "Too many retries", "OK");
                }

            }



        }
    }
}

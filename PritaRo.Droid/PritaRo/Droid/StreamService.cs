using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using AndroidX.Core.Content;
using PdfSharpCore.Drawing;
using PdfSharpCore.Drawing.Layout;
using PdfSharpCore.Drawing.Layout.enums;
using PdfSharpCore.Pdf;
using PritaRo.SourceCode.AuditReport;

[assembly: Xamarin.Forms.Dependency(typeof(PritaRo.Droid.StreamService))]

namespace PritaRo.Droid
{
    /// <summary>
    /// HTTP requests, app files, e-mail and browser intents, permissions and the asset tracking PDF.
    /// </summary>
    public class StreamService : IStreamService
    {
        // The recorder's certificate is self-signed, so it is accepted for the recorder's address
        // only; every other server is checked as usual. Proxies come from the system settings.
        static readonly HttpClient client = new HttpClient(new HttpClientHandler
        {
            UseCookies = false,
            ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || request.RequestUri.Host == SecurityAuditUtilities.NVRMainAddress
        }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        /// <summary>
        /// A non-empty postString is sent as the body of a POST, or of a PUT when it starts with
        /// "__put__"; user is "Bearer token" or a user name for basic authentication with pass.
        /// Returns the body as text (bytes with returnBinary) or the value of headerToSearch. An
        /// error status still gives its body as text, since callers read the server's message in
        /// it; a knowledge base 404 gives "not found". No answer, or an error status for a binary
        /// download, gives null.
        /// </summary>
        public object HttpGet(string address, string cookieVal, string user, string pass, string postString, int timeOut = 15000, bool returnBinary = false, string headerToSearch = "", string contentType = "application/json", bool forKnowledgeBase = false)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, address);
                if (!string.IsNullOrEmpty(postString))
                {
                    request.Method = postString.StartsWith("__put__") ? HttpMethod.Put : HttpMethod.Post;
                    if (request.Method == HttpMethod.Put)
                        postString = postString.Substring("__put__".Length);
                    request.Content = new StringContent(postString, Encoding.UTF8, contentType == "" ? null : contentType);
                }
                if (!string.IsNullOrEmpty(cookieVal))
                    request.Headers.TryAddWithoutValidation("Cookie", cookieVal);
                if (user.StartsWith("Bearer "))
                    request.Headers.TryAddWithoutValidation("Authorization", user);
                else if (user != "")
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + pass)));

                using (var cancel = new CancellationTokenSource(timeOut))
                using (var response = client.Send(request, cancel.Token))
                {
                    if (headerToSearch != "")
                        return response.Headers.TryGetValues(headerToSearch, out var values) || response.Content.Headers.TryGetValues(headerToSearch, out values) ? string.Join("; ", values) : null;
                    if (forKnowledgeBase && response.StatusCode == HttpStatusCode.NotFound)
                        return "not found";
                    if (returnBinary)
                        return response.IsSuccessStatusCode ? response.Content.ReadAsByteArrayAsync(cancel.Token).Result : null;
                    return response.Content.ReadAsStringAsync(cancel.Token).Result;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("HttpGet " + address + " failed: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Creates the file, replacing any earlier one, in the guru_temp folder that the file provider
        /// shares with other apps.
        /// </summary>
        public Stream GetStream(string fileName, out string path)
        {
            path = Path.Combine(Application.Context.GetExternalFilesDir(null).AbsolutePath, "guru_temp", fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return File.Create(path);
        }

        /// <summary>
        /// Null for a photo slot never taken. The stream is read from its start, so a report can be
        /// built again from the same photos.
        /// </summary>
        public XImage ImageForPdf(Stream stream)
        {
            if (stream == null)
                return null;
            var bytes = new MemoryStream();
            if (stream.CanSeek)
                stream.Position = 0;
            stream.CopyTo(bytes);
            return XImage.FromStream(() => new MemoryStream(bytes.ToArray()));
        }

        // Android's Patterns.EMAIL_ADDRESS.
        public bool IsValidEmail(string email)
        {
            return Regex.IsMatch(email ?? "", @"^[a-zA-Z0-9+._%\-]{1,256}@[a-zA-Z0-9][a-zA-Z0-9\-]{0,64}(\.[a-zA-Z0-9][a-zA-Z0-9\-]{0,25})+$");
        }

        /// <summary>
        /// Opens the mail app with the file attached and returns the file's content URI, whose grant
        /// App.OnResume takes back through RevokeAuth; null when the mail can't be opened.
        /// </summary>
        public object OpenEmail(string path, string to, string subject, string body)
        {
            try
            {
                Android.Net.Uri uri = FileProvider.GetUriForFile(MainActivity.mainActivity, "com.zensalix.pritaro.fileprovider", new Java.IO.File(path));
                Intent intent = new Intent(Intent.ActionSend).SetType("plain/text");
                intent.PutExtra(Intent.ExtraEmail, new[] { to });
                intent.PutExtra(Intent.ExtraSubject, subject);
                intent.PutExtra(Intent.ExtraText, body);
                intent.PutExtra(Intent.ExtraStream, uri);
                intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);
                MainActivity.mainActivity.StartActivity(intent);
                return uri;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void OpenUrl(string url)
        {
            MainActivity.mainActivity.StartActivity(new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse(url)).AddFlags(ActivityFlags.NewTask));
        }

        /// <summary>
        /// Asks the user and waits for the answer, which MainActivity.OnRequestPermissionsResult
        /// records for request code 1 (location), 2 (storage) or 3 (camera) as 1 (granted) or -1.
        /// </summary>
        public async Task<bool> RequestPermission(PermissionType permission)
        {
            MainActivity.locationCompleted = MainActivity.storageCompleted = MainActivity.cameraCompleted = 0;
            if (permission == PermissionType.location)
                MainActivity.mainActivity.RequestPermissions(new[] { Manifest.Permission.AccessFineLocation }, MainActivity.RequestLocationId);
            else if (permission == PermissionType.storage)
                MainActivity.mainActivity.RequestPermissions(new[] { Manifest.Permission.WriteExternalStorage, Manifest.Permission.ReadExternalStorage }, MainActivity.RequestStorageId);
            else
                MainActivity.mainActivity.RequestPermissions(new[] { Manifest.Permission.Camera }, MainActivity.RequestCameraId);
            // Only the flag of this request leaves 0.
            int answer;
            while ((answer = MainActivity.locationCompleted + MainActivity.storageCompleted + MainActivity.cameraCompleted) == 0)
                await Task.Delay(100);
            return answer == 1;
        }

        /// <summary>
        /// Takes back the access that other apps were given to a shared file (target is its URI).
        /// </summary>
        public void RevokeAuth(object target, string type)
        {
            if (target is Android.Net.Uri uri)
                MainActivity.mainActivity.RevokeUriPermission(uri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
        }

        /// <summary>
        /// The asset tracking report: the fields in the order MobileAssetTracking passes them, the
        /// position and the photos taken. Returns the file's path, or "" when it can't be made.
        /// </summary>
        public string SavePdf(Stream stream1, Stream stream2, Stream stream3, string fileName, double latitude, double longitude, string[] parameters, object screenshot)
        {
            string path = "";
            try
            {
                if (!AuditUtilities.pdfGlobalFontSet)
                {
                    AuditUtilities.pdfGlobalFontSet = true;
                    PdfSharpCore.Fonts.GlobalFontSettings.FontResolver = new PdfFontResolver();
                }
                var document = new PdfDocument();
                XGraphics graph = XGraphics.FromPdfPage(document.AddPage());
                graph.DrawString("Mobile Asset Tracking", new XFont("Roboto", 20), XBrushes.Blue, 40, 60);
                var font = new XFont("Roboto", 10);
                string[] labels = { "NVR Serial #:", "Caddy Serial #:", "Bus #:", "Ticket #:", "Sent By:" };
                double y = 100;
                for (int i = 0; i < labels.Length; i++, y += 20)
                    graph.DrawString(labels[i] + " " + parameters[i], font, XBrushes.Black, 40, y);
                graph.DrawString(string.Format(CultureInfo.InvariantCulture, "Position: {0:0.000000}, {1:0.000000}", latitude, longitude), font, XBrushes.Black, 40, y);
                new XTextFormatter(graph).DrawString("Notes: " + parameters[5], font, XBrushes.Black, new XRect(40, y + 10, 515, 150),
                    new TextFormatAlignment { Horizontal = XParagraphAlignment.Left, Vertical = XVerticalAlignment.Top });
                double x = 40;
                foreach (XImage photo in new[] { stream1, stream2, stream3 }.Select(ImageForPdf).Where(photo => photo != null))
                {
                    graph.DrawImage(photo, x, y + 170, 160, 160.0 * photo.PixelHeight / photo.PixelWidth);
                    x += 177;
                }
                using (Stream file = GetStream(fileName, out path))
                    document.Save(file);
            }
            catch (Exception e)
            {
                Console.WriteLine("SavePdf failed: " + e.Message);
                path = "";
            }
            return path;
        }
    }
}

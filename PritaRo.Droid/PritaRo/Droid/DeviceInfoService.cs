/*
 * Android implementation of the device-info service, resolved through DependencyService. It
 * answers queries about form factor, OS version, screen width and free storage, and loads font
 * asset bytes. It also sets the main activity's orientation and soft-keyboard behaviour, and opens
 * PDFs in an external viewer. The two PDF paths meet in GrantFileAccess: OpenPdf downloads into a
 * fixed file under the app's external files directory, and OpenPdfDocument wraps an existing path.
 * Both then expose the file through a FileProvider URI. Several methods read
 * MainActivity.mainActivity, so that activity must be set before they are called.
 */
using System;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Content.Res;
using System.IO;


using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Java.IO;
using Java.Security;
using Java.Lang;
using Java.Interop;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;

using Path = System.IO.Path;
using File = Java.IO.File;

using Xamarin.Essentials;
using AndroidX.Core.Content;

[assembly: Xamarin.Forms.Dependency(typeof(PritaRo.Droid.DeviceInfoService))]

namespace PritaRo.Droid
{
    public class DeviceInfoService : IDeviceInfoService
    {

        /// <summary>
        /// Static, so the cached Typeface is shared by every instance for the life of the process.
        /// </summary>
        private static Typeface textTypeface;

        public bool IsTablet()
        {
            // Xamarin.Forms sets Idiom from the screen size when it starts.
            return Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Tablet;
        }

        public bool IsIphoneX()
        {
            return false;
        }

        /// <summary>
        /// Copies the whole named file from the APK assets into memory. A missing asset makes
        /// Assets.Open throw, so a null result is not returned to callers.
        /// </summary>
        public byte[] GetFont(string fontName)
        {
            byte[] customFont = null;


            using (var stream = Application.Context.Assets.Open(fontName))
            {
                MemoryStream ms = new MemoryStream();
                stream.CopyTo(ms);
                ms.Flush();
                ms.Position = 0;
                customFont = ms.ToArray();
            }
            return customFont;

        }

        public double MeasureTextHeight(Xamarin.Forms.View view, string text, double width, double fontSize, string fontName)
        {
            double retValue = 0;

            retValue = width * 2;
            return retValue;
        }

        private static Typeface GetTypeface(string fontName)
        {
            if (null == fontName)
            {
                return Typeface.Default;
            }
            if (null == textTypeface)
            {
                textTypeface = Typeface.Create(fontName, TypefaceStyle.Normal);
            }
            return textTypeface;
        }

        /// <summary>
        /// Builds a content URI for the file and a view intent typed as PDF. Each package that can
        /// handle the intent is also granted read and write access to the URI directly, in addition
        /// to the read flag carried on the intent. A failure to start a viewer, such as no PDF app
        /// being installed, is swallowed and the URI is still returned. A non-null result therefore
        /// does not prove a viewer opened.
        /// </summary>
        private async Task<object> GrantFileAccess(File fil)
        {
            File file2 = fil;
            // The file must lie under a path configured for this authority in the provider's XML,
            // or GetUriForFile throws.
            Android.Net.Uri targetUri = FileProvider.GetUriForFile(MainActivity.mainActivity, "com.zensalix.pritaro.fileprovider", file2);
            Intent intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(targetUri, "application/pdf");
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            intent.AddFlags(ActivityFlags.NewTask);
            intent.AddFlags(ActivityFlags.ClearTop);


            foreach (ResolveInfo resolveInfo in MainActivity.mainActivity.PackageManager.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly))
            {
                string packageName = resolveInfo.ActivityInfo.PackageName;


                MainActivity.mainActivity.GrantUriPermission(packageName, targetUri, ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
            }

            await Task.Delay(500);
            try
            {
                MainActivity.mainActivity.StartActivity(intent);

            }
            catch (System.Exception)
            {

            }
            return targetUri;
        }


        /// <summary>
        /// Every call downloads into the same guru_temp/guru_downloaded.pdf, so each download
        /// overwrites the previous one. It returns null if the download or write fails; otherwise
        /// it returns the URI from GrantFileAccess.
        /// </summary>
        public async Task<object> OpenPdf(string url)
        {
            File file = new File(Application.Context.GetExternalFilesDir(null).AbsolutePath + "/guru_temp");
            file.Mkdir();
            File fil = new File(file, "guru_downloaded.pdf");
            bool error = false;

            // The file is created before the download starts, so a failed download leaves an empty
            // or partial file behind. Close sits after the try/catch, so it runs on both success
            // and failure.
            var fileStream = System.IO.File.Create(fil.AbsolutePath);
            await Task.Run(() =>
            {

                try
                {
                    StreamService serv = new StreamService();
                    // If HttpGet returns null, Write throws NullReferenceException, which the
                    // catch turns into error = true.
                    byte[] result = (byte[])serv.HttpGet(url, "", "", "", "", 15000,true,"","application/pdf",false);
                    fileStream.Write(result, 0, result.Length);
                }
                catch (System.Exception e)
                {
                    error = true;
                }
                fileStream.Close();
            });
            if (error)
            {
                return null;
            }
            return await GrantFileAccess(fil);
        }

        public async Task<object> OpenPdfDocument(string pdfDocumentPath)
        {
            // The path is only split into directory and name; nothing checks that the file exists
            // before the URI is built.
            File file = new File(Path.GetDirectoryName(pdfDocumentPath), Path.GetFileName(pdfDocumentPath));
            return await GrantFileAccess(file);
        }

        public void SetPortraitMode( bool portraitOnly)
        {
            if(portraitOnly)
            {
                MainActivity.mainActivity.RequestedOrientation = ScreenOrientation.Portrait;
            }
            else
            {
                // Unspecified lets the system pick the orientation from the sensor and the user's
                // settings again.
                MainActivity.mainActivity.RequestedOrientation = ScreenOrientation.Unspecified;
            }

        }

        public void SetKeyboardShrinkMode(bool shrinkMode)
        {
            Activity main = MainActivity.mainActivity;
            if (shrinkMode)
            {
                // AdjustResize shrinks the window so the keyboard does not cover it. AdjustPan
                // keeps the size and pans the content so the focused field stays visible.
                main.Window.SetSoftInputMode(SoftInput.AdjustResize);
            }
            else
            {
                main.Window.SetSoftInputMode(SoftInput.AdjustPan);
            }
        }

        public bool OkForMobileAssetTracking()
        {
            // Returns true on Android 4.4 (API 19) and later.
            if (Build.VERSION.SdkInt < BuildVersionCodes.Kitkat)
            {

                return false;
            }
            return true;
        }

        public int GetAndroidVersion()
        {
            // The API level as an integer, for example 29 on Android 10.
            return (int)Android.OS.Build.VERSION.SdkInt;
        }


        public int GetScreenWidth()
        {
           
            

            var activity = MainActivity.mainActivity;

            // GetSystemService returns a Java object, so JavaCast performs the Java-side cast to
            // IWindowManager that a C# cast cannot.
            var display = (activity.GetSystemService(Context.WindowService)).JavaCast<IWindowManager>().DefaultDisplay;

            var size = new Android.Graphics.Point();

            display.GetSize(size);
            // Width in pixels, which depends on the current orientation.
            return size.X;

        }

        public long GetAvailableMemory()
        {
            // Free bytes usable by the app on the data partition; this is storage, not RAM.
            return Android.OS.Environment.DataDirectory.UsableSpace;
        }
    }
}

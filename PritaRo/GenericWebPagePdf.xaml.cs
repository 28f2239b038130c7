/*
 * Shows AuditReport.pdf from the directory of the stream service's temporary file path in the web
 * view. After each navigation it waits 500 ms and sets ForRefresh to 1.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PritaRo
{
    public partial class GenericWebPagePdf : CustomContentPage
    {
        public string pdfPath = "";
        public GenericWebPagePdf()
        {
            InitializeComponent();
            string downloadPath = "";
            if (pdfPath == "")
            {
                DependencyService.Get<IStreamService>().GetStream("test.tmp", out downloadPath).Close();
            }
            else
            {
                downloadPath = pdfPath;
            }
            int i = downloadPath.LastIndexOf('/');
            // Keeps the text before the last '/', so "/data/files/test.tmp" gives
            // "/data/files/AuditReport.pdf".
            downloadPath = downloadPath.Substring(0, downloadPath.Length - (downloadPath.Length - i));
            downloadPath += "/AuditReport.pdf";

            WebBrowser.Source = downloadPath;

            WebBrowser.Navigated += async (sender, e) =>
            {
                await Task.Delay(500);
                WebBrowser.ForRefresh = 1;
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}

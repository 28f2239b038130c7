using System.Threading.Tasks;

namespace PritaRo
{
    public interface IDeviceInfoService
    {
        bool IsTablet();
        bool IsIphoneX();
        byte[] GetFont(string fontName);
        /// <summary>
        /// Height the text needs when wrapped to the given width with that font and size.
        /// </summary>
        double MeasureTextHeight(Xamarin.Forms.View view, string text, double width, double fontSize, string fontName);
        Task<object> OpenPdf(string url);
        Task<object> OpenPdfDocument(string pdfDocumentPath);
        /// <summary>
        /// True keeps the app in portrait; false lifts the restriction.
        /// </summary>
        void SetPortraitMode(bool portraitOnly);
        void SetKeyboardShrinkMode(bool shrinkMode);
        bool OkForMobileAssetTracking();
        int GetAndroidVersion();
        int GetScreenWidth();
        long GetAvailableMemory();
    }
}

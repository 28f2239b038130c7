// Stand-in for ZXing.Net.Mobile: the camera sees a QR code of StandIn.DeviceSettings.ScanText (none: the scan
// is cancelled). It is drawn with ZXing.Net's writer and read back with its reader, limited to the formats
// asked for.
using System.Collections.Generic;
using System.Threading.Tasks;
using ZXing.Common;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool TryHarder { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }

    public class MobileBarcodeScanner
    {
        public static void Initialize(Android.App.Application application) { }

        public bool UseCustomOverlay { get; set; }

        public void AutoFocus() { }

        public Task<Result> Scan(MobileBarcodeScanningOptions options) => Task.Run(() =>
        {
            var text = StandIn.DeviceSettings.ScanText;
            if (text == "")
                return null;
            var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 400, Height = 400 } };
            var image = writer.Write(text);
            var reader = new BarcodeReaderGeneric();
            reader.Options.TryHarder = options.TryHarder;
            if (options.PossibleFormats?.Count > 0)
                reader.Options.PossibleFormats = options.PossibleFormats;
            return reader.Decode(image.Pixels, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
        });
    }
}

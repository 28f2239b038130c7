/*
 * Platform service, registered with the Xamarin.Forms DependencyService, that opens the ZXing
 * camera scanner with its default overlay, limited to QR codes, and returns the decoded text. A
 * null result or any exception during the scan yields an empty string, so callers cannot tell a
 * scan with no result from an error.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using PritaRo.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(PritaRo.Droid.QRCodeScanService))]

namespace PritaRo.Droid
{
    public class QRCodeScanService : IQRCodeScanService
    {
        public async System.Threading.Tasks.Task<string> ScanAsync()
        {
            var optionsCustom = new MobileBarcodeScanningOptions();
            var scanner = new MobileBarcodeScanner()
            {
                UseCustomOverlay = false,
            };

            // TryHarder is off, so the decoder spends less effort on each frame.
            optionsCustom.TryHarder = false;
            optionsCustom.PossibleFormats = new List<ZXing.BarcodeFormat>()
            {
                ZXing.BarcodeFormat.QR_CODE
            };

            ZXing.Result result = null;

            // An exception from AutoFocus is discarded and scanning goes ahead.
            try
            {
                // Start listening for autofocus events.
                scanner.AutoFocus();
            }
            catch (Exception ex)
            {
            }


            try
            {
                result = await scanner.Scan(optionsCustom);
            }
            catch (Exception ex)
            {
                result = null;
            }

            if (result != null)
            {
                return result.Text;
            }
            else
            {
                return "";
            }
        }
    }
}

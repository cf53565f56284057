/*
 * Scans a QR code with the ZXing camera scanner, showing a translated prompt above the preview,
 * and returns the decoded text.
 */
using System;
using HiveMonitoring.Droid;
using HiveMonitoring.Extensions;
using System.Threading.Tasks;
using ZXing.Mobile;

using Xamarin.Forms;

[assembly: Dependency(typeof(QrCodeScanner))]
namespace HiveMonitoring.Droid
{
    public class QrCodeScanner : IQrCodeScanner
    {
        public async Task<string> ScanAsync()
        {
            try
            {
                var options = new MobileBarcodeScanningOptions();
                var scanner = new MobileBarcodeScanner
                {
                    TopText = "lblScanApiKey".Translate()
                };

                var result = await scanner.Scan(options);

                // Returns null when the scanner gives no result.
                return result?.Text;
            }
            catch (Exception ex)
            {
                // Any exception is logged and also becomes null, so callers get the same value for
                // a failure as for no result.
                Console.WriteLine($"Error when scanning QR code: {ex}");
                return null;
            }
        }
    }
}

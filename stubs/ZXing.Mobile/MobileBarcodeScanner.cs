// Stand-in for ZXing.Net.Mobile (ZXing.Mobile): the camera is the picture file HIVE_CAMERA_PICTURE names, decoded with ZXing.Net.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
    }

    public class MobileBarcodeScanner
    {
        public string TopText { get; set; }

        // The barcode in the camera's picture, or null when there is no picture or no barcode in it (a cancelled scan).
        public Task<Result> Scan(MobileBarcodeScanningOptions options) => Task.Run(() =>
        {
            var picture = Environment.GetEnvironmentVariable("HIVE_CAMERA_PICTURE");
            Console.WriteLine($"[Camera] {TopText}: {picture}");
            if (!File.Exists(picture))
                return null;
            using (var codec = SKCodec.Create(picture))
            {
                if (codec == null)
                    return null;
                var info = codec.Info.WithColorType(SKColorType.Bgra8888);
                using (var bitmap = SKBitmap.Decode(codec, info))
                    return new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(bitmap.Bytes, info.Width, info.Height, RGBLuminanceSource.BitmapFormat.BGRA32));
            }
        });
    }
}

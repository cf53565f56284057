/*
 * Services that each platform supplies to the shared code: culture name, push token, photo
 * picking, QR scanning and a check that SSL works.
 */
using System.IO;
using System.Threading.Tasks;

namespace HiveMonitoring
{
    public interface IOsCulture
    {
        string GetCultureName();
    }

    public interface INotificationTokenManager
    {
        Task<string> GetCurrentToken();
    }

    public interface IPhotoPickerService
    {
        Task<Stream> GetImageStreamAsync();
    }

    public interface IQrCodeScanner
    {
        Task<string> ScanAsync();
    }

    public interface IVersionManager
    {
        bool IsSslWorking();
    }
}

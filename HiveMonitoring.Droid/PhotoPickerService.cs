/*
 * Opens the system chooser for any image type and returns a task. MainActivity completes that task
 * with the picked image's stream once the PickImageId result arrives.
 */
using Android.App;
using Android.Content;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Dependency(typeof(HiveMonitoring.Droid.PhotoPickerService))]
namespace HiveMonitoring.Droid
{
    public class PhotoPickerService : IPhotoPickerService
    {
        public Task<Stream> GetImageStreamAsync()
        {
            var imageIntent = new Intent();
            imageIntent.SetType("image/*");
            imageIntent.SetAction(Intent.ActionGetContent);
            ((Activity)MainActivity.Instance).StartActivityForResult(Intent.CreateChooser(imageIntent, "Select Picture"), MainActivity.PickImageId);

            // Each call replaces the completion source that MainActivity holds, so the result
            // completes the latest call's task.
            MainActivity.Instance.PickImageTaskCompletionSource = new TaskCompletionSource<Stream>();
            return MainActivity.Instance.PickImageTaskCompletionSource.Task;
        }
    }
}

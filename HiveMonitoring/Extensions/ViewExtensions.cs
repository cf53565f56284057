/*
 * Animates a view's background colour and returns a task that completes when the animation ends.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace HiveMonitoring.Extensions
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Animates the background colour from its current value to the given one.
        /// </summary>
        public static Task<bool> ChangeBackgroundColorTo(this VisualElement view, Color color, uint length = 250)
        {
            var start = view.BackgroundColor;
            var done = new TaskCompletionSource<bool>();
            // Each RGBA channel moves linearly with the progress t from 0 to 1; for example, red
            // going from 0 to 1 is 0.25 at t = 0.25. Because finished reports cancellation, the
            // task gives false when the animation is aborted and true when it runs to the end.
            view.Animate(nameof(ChangeBackgroundColorTo), t => view.BackgroundColor = Color.FromRgba(
                    start.R + (color.R - start.R) * t, start.G + (color.G - start.G) * t,
                    start.B + (color.B - start.B) * t, start.A + (color.A - start.A) * t),
                length: length, finished: (v, cancelled) => done.SetResult(!cancelled));
            return done.Task;
        }
    }
}

/*
 * Adds pinch-zoom to the Forms scroll view on Android by passing every touch both to the normal
 * scroll handling and to a ScaleGestureDetector, which reports pinch start, each scale step and
 * end to the Forms element. The detector is created in OnElementChanged, which must run before
 * touches arrive.
 */
using Android.Content;
using Android.Views;
using PinchableScrollView.Android;
using PinchableScrollView.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(PinchableScrollView.Forms.PinchableScrollView), typeof(PinchableScrollViewRenderer))]
namespace PinchableScrollView.Android
{
    public class PinchableScrollViewRenderer : ScrollViewRenderer, ScaleGestureDetector.IOnScaleGestureListener
    {
        private ScaleGestureDetector _scaleDetector;

        public PinchableScrollViewRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);
            _scaleDetector = new ScaleGestureDetector(Context, this);
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // The base result is discarded, so the detector's return value alone reports whether
            // the event was handled.
            base.DispatchTouchEvent(e);
            return _scaleDetector.OnTouchEvent(e);
        }

        public bool OnScale(ScaleGestureDetector detector)
        {
            ((PinchableScrollView.Forms.PinchableScrollView)Element).OnPinchContinued(detector.ScaleFactor);
            // Returning true consumes the step, so the next ScaleFactor is relative to this event,
            // not cumulative.
            return true;
        }

        public bool OnScaleBegin(ScaleGestureDetector detector)
        {
            ((PinchableScrollView.Forms.PinchableScrollView)Element).OnPinchStarted();
            // Returning true lets the detector continue tracking this gesture.
            return true;
        }

        public void OnScaleEnd(ScaleGestureDetector detector)
        {
            ((PinchableScrollView.Forms.PinchableScrollView)Element).OnPinchEnded(detector.ScaleFactor);
        }
    }
}

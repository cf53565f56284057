// Stand-in for Mono.Android's Android.Views: views, touch events and the pinch (scale) detector.
using System;
using System.Linq;
using Android.Content;

namespace Android.Views
{
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, PointerDown = 5, PointerUp = 6, Mask = 0xff }

    public class MotionEvent
    {
        private readonly (float X, float Y)[] _pointers;

        private MotionEvent(MotionEventActions action, int actionIndex, (float X, float Y)[] pointers)
        {
            ActionMasked = action;
            ActionIndex = actionIndex;
            _pointers = pointers;
        }

        public MotionEventActions ActionMasked { get; }
        public int ActionIndex { get; }
        public int PointerCount => _pointers.Length;

        public float GetX(int pointerIndex) => _pointers[pointerIndex].X;
        public float GetY(int pointerIndex) => _pointers[pointerIndex].Y;

        // A touch event: every pointer down with its position; actionIndex is the pointer going down or up.
        public static MotionEvent Obtain(MotionEventActions action, int actionIndex, params (float X, float Y)[] pointers) =>
            new MotionEvent(action, actionIndex, pointers);
    }

    public class View
    {
        public View(Context context) => Context = context;

        public Context Context { get; }

        /// <summary>
        /// This always gives false and calls no OnTouchEvent or touch listener, whereas Android's
        /// View passes the event on to them.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => false;
    }

    // Android's pinch detection: the span is the pointers' spread around their focus; a pinch begins once the span
    // moves past the slop, and the scale factor is the span over the span last consumed by OnScale.
    public class ScaleGestureDetector
    {
        /// <summary>
        /// The slop and minimum span are fixed values here, and the context is ignored, whereas
        /// Android derives both from the device's configuration and also enables double-tap quick
        /// scale by default.
        /// </summary>
        private const float SpanSlop = 16, MinSpan = 170;
        private readonly IOnScaleGestureListener _listener;
        private float _initialSpan, _prevSpan, _currSpan;
        private bool _inProgress;

        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) => _listener = listener;

        public float ScaleFactor => _prevSpan > 0 ? _currSpan / _prevSpan : 1;

        public bool OnTouchEvent(MotionEvent e)
        {
            var action = e.ActionMasked;
            var streamComplete = action == MotionEventActions.Up || action == MotionEventActions.Cancel;
            if ((action == MotionEventActions.Down || streamComplete) && _inProgress)
            {
                _listener.OnScaleEnd(this);
                _inProgress = false;
                _initialSpan = 0;
            }
            if (streamComplete)
                return true;
            var configChanged = action == MotionEventActions.Down || action == MotionEventActions.PointerUp || action == MotionEventActions.PointerDown;
            var pointers = Enumerable.Range(0, e.PointerCount)
                .Where(i => action != MotionEventActions.PointerUp || i != e.ActionIndex).Select(i => (X: e.GetX(i), Y: e.GetY(i))).ToList();
            float focusX = pointers.Average(p => p.X), focusY = pointers.Average(p => p.Y);
            var span = (float)Math.Sqrt(Math.Pow(2 * pointers.Average(p => Math.Abs(p.X - focusX)), 2) + Math.Pow(2 * pointers.Average(p => Math.Abs(p.Y - focusY)), 2));
            var wasInProgress = _inProgress;
            if (_inProgress && (span < MinSpan || configChanged))
            {
                _listener.OnScaleEnd(this);
                _inProgress = false;
                _initialSpan = span;
            }
            if (configChanged)
                _initialSpan = _prevSpan = _currSpan = span;
            if (!_inProgress && span >= MinSpan && (wasInProgress || Math.Abs(span - _initialSpan) > SpanSlop))
            {
                _prevSpan = _currSpan = span;
                _inProgress = _listener.OnScaleBegin(this);
            }
            if (action == MotionEventActions.Move)
            {
                _currSpan = span;
                if (!_inProgress || _listener.OnScale(this))
                    _prevSpan = _currSpan;
            }
            return true;
        }

        public interface IOnScaleGestureListener
        {
            bool OnScale(ScaleGestureDetector detector);
            bool OnScaleBegin(ScaleGestureDetector detector);
            void OnScaleEnd(ScaleGestureDetector detector);
        }
    }
}

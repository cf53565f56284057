/*
 * Keeps a visible window inside a virtual range in step with native scrolling and pinching.
 * Scrolling moves the window's left edge, pinching scales its width about its centre, and setting
 * VirtualBounds clamps it again. Every change sizes the empty content, scrolls to match and raises
 * VisibleBoundsChanged.
 */
using System;
using PinchableScrollView.Forms;
using Xamarin.Forms;

namespace HivePlots
{
    /// <summary>
    /// Scrolls over VirtualBounds with a content as many view widths wide as the zoom, so the
    /// scroll position and the pinch scale give VisibleBounds.
    /// </summary>
    public class ScrollOverlayView : PinchableScrollView.Forms.PinchableScrollView
    {
        private readonly ContentView _content = new ContentView();
        private Rectangle _virtualBounds;
        private Rectangle _visibleBounds;
        /// <summary>
        /// Holds -1 while the view size or the window width is unknown. OnScrolled ignores scrolls
        /// in that state.
        /// </summary>
        private double _contentWidth;

        public ScrollOverlayView()
        {
            Content = _content;
            Scrolled += OnScrolled;
            PinchChanged += OnPinchChanged;
        }

        public event EventHandler VisibleBoundsChanged;

        public float ScalingSensitivity { get; set; }

        public bool AutoZoomOut { get; set; }

        public Rectangle VisibleBounds => _visibleBounds;

        public Rectangle VirtualBounds
        {
            get { return _virtualBounds; }
            set
            {
                _virtualBounds = value;
                // On the first set, or with AutoZoomOut, the window spans the whole range.
                // Otherwise the current width is kept and only clamped.
                SetVisibleBounds(_visibleBounds.Left, AutoZoomOut || _visibleBounds.Width <= 0 ? value.Width : _visibleBounds.Width);
            }
        }

        private void SetVisibleBounds(double left, double width)
        {
            width = Math.Min(width, _virtualBounds.Width);
            // The width is capped first, then left is clamped so the window stays inside the
            // range. For example, with a range of 0–100, width 30 and left 90, left becomes 70.
            left = Math.Max(_virtualBounds.Left, Math.Min(left, _virtualBounds.Right - width));
            _visibleBounds = new Rectangle(left, _virtualBounds.Top, width, _virtualBounds.Height);
            UpdateContent();
            VisibleBoundsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void UpdateContent()
        {
            // Content width is the view width times the zoom. For example, a 300 px view showing
            // 25 of 100 units gives 1200 px.
            _contentWidth = Width > 0 && _visibleBounds.Width > 0 ? Width * _virtualBounds.Width / _visibleBounds.Width : -1;
            _content.WidthRequest = _contentWidth;
            if (_contentWidth <= 0)
                return;
            // Maps left to a pixel offset. For example, left 50 in 0–100 over 1200 px gives 600.
            var scrollX = (_visibleBounds.Left - _virtualBounds.Left) / _virtualBounds.Width * _contentWidth;
            // The half-pixel tolerance keeps a scroll that started in OnScrolled from triggering
            // another scroll, which would loop.
            if (Math.Abs(scrollX - ScrollX) > 0.5)
                ScrollToAsync(scrollX, 0, false);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The content width depends on Width, so it is recomputed whenever the size changes.
            UpdateContent();
        }

        private void OnScrolled(object sender, ScrolledEventArgs e)
        {
            if (_contentWidth > 0)
                SetVisibleBounds(_virtualBounds.Left + e.ScrollX / _contentWidth * _virtualBounds.Width, _visibleBounds.Width);
        }

        private void OnPinchChanged(object sender, PinchedEventArgs e)
        {
            // A running scale is relative to the previous event, as the platform's detector reports it.
            var zoom = 1 + (e.Scale - 1) * ScalingSensitivity;
            // For example, scale 1.1 with sensitivity 0.5 gives zoom 1.05. A zoom of 0 or less is
            // dropped. Zoom 2 with centre 50 and width 40 gives left 40 and width 20.
            if (e.Status == GestureStatus.Running && zoom > 0 && _visibleBounds.Width > 0)
                SetVisibleBounds(_visibleBounds.Center.X - _visibleBounds.Width / zoom / 2, _visibleBounds.Width / zoom);
        }
    }
}

// Stand-in for Xamarin.Forms.Platform.Android: the activity that hosts a Forms application and the ScrollView renderer.
using System;
using Android.App;
using Android.Content;
using Android.Views;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        private Application _application;
        private bool _started;

        // The application shows its main page through Forms.Init's platform; the activity drives its lifecycle.
        protected void LoadApplication(Application application) => _application = application;

        // The app starts on the first OnStart, resumes on later ones and sleeps when the activity stops.
        protected internal override void OnStart()
        {
            base.OnStart();
            if (_started)
                _application?.SendResume();
            else
                _application?.SendStart();
            _started = true;
        }

        protected internal override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }
    }

    public class VisualElementChangedEventArgs : EventArgs
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public VisualElement OldElement { get; }
        public VisualElement NewElement { get; }
    }

    public class ScrollViewRenderer : global::Android.Views.View, IRegisterable
    {
        private float _lastX, _lastY;

        public ScrollViewRenderer(Context context) : base(context)
        {
        }

        public VisualElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new VisualElementChangedEventArgs(old, element));
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e)
        {
        }

        // A one-finger drag scrolls the ScrollView within its content, as the native scroll view does.
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.PointerCount == 1 && e.ActionMasked == MotionEventActions.Move && Element is ScrollView view)
                ((IScrollViewController)view).SetScrolledPosition(
                    Math.Clamp(view.ScrollX + _lastX - e.GetX(0), 0, Math.Max(0, view.ContentSize.Width - view.Width)),
                    Math.Clamp(view.ScrollY + _lastY - e.GetY(0), 0, Math.Max(0, view.ContentSize.Height - view.Height)));
            _lastX = e.GetX(0);
            _lastY = e.GetY(0);
            return true;
        }
    }
}

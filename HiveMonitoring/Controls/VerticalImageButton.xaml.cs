/*
 * Combines an image and a label in a tappable ContentView and raises Clicked when tapped. Text and
 * ImageSource are bindable properties. Their change callbacks copy each new value into the named
 * Label and Image elements, so those elements are updated only through the callbacks.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace HiveMonitoring.Controls
{
    public partial class VerticalImageButton : ContentView
    {
        public event EventHandler Clicked;

        public static BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(VerticalImageButton),
            propertyChanged: TextPropertyChanged,
            defaultBindingMode: BindingMode.TwoWay);
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                // When the current text is null, Equals is not called, and the setter returns
                // early only if the new value is also null; otherwise string equality decides.
                if (Text?.Equals(value) ?? value is null)
                {
                    return;
                }

                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        public static BindableProperty ImageSourceProperty = BindableProperty.Create(
            nameof(ImageSource),
            typeof(ImageSource),
            typeof(VerticalImageButton),
            propertyChanged: ImageSourcePropertyChanged,
            defaultBindingMode: BindingMode.TwoWay);
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set
            {
                if (ImageSource?.Equals(value) ?? value is null)
                {
                    return;
                }

                SetValue(ImageSourceProperty, value);
                OnPropertyChanged();
            }
        }


        public VerticalImageButton()
        {
            InitializeComponent();
        }

        void OnTapped(object sender, EventArgs e)
        {
            // The control itself is passed as the sender, and no tap details are forwarded.
            Clicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs on every value change, including one applied by a binding through SetValue without
        /// the CLR setter, so the Image stays in step either way.
        /// </summary>
        private static void ImageSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((VerticalImageButton)bindable).Image.Source = (ImageSource)newValue;
        }

        private static void TextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((VerticalImageButton)bindable).Label.Text = (string)newValue;
        }
    }
}

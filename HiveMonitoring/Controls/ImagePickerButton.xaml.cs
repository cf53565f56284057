using System;
using System.IO;
using HiveMonitoring.Converters;
using HiveMonitoring.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
// ReSharper disable RedundantCast

namespace HiveMonitoring.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImagePickerButton : ContentView
	{
		/// <summary>
		/// Two-way by default, so bytes picked here flow back to the bound source; the change
		/// callback keeps the displayed image in step with every new value.
		/// </summary>
		public static BindableProperty ImageArrayProperty = BindableProperty.Create("ImageArray", typeof(byte[]), typeof(ImagePickerButton), null, BindingMode.TwoWay, null, ImageArrayChanged);
		public byte[] ImageArray
		{
			get => (byte[])GetValue(ImageArrayProperty);
			set
			{
				// Reference equality for arrays, so only the same array instance counts as
				// unchanged; a new array with equal bytes is still set.
				if (object.Equals(ImageArray, value))
				{
					return;
				}

				SetValue(ImageArrayProperty, value);
				OnPropertyChanged();
			}
		}

		private readonly IPhotoPickerService _photoPickerService = DependencyService.Get<IPhotoPickerService>();

		public ImagePickerButton()
		{
			InitializeComponent();
			Image.Source = ImageSource.FromFile("default_ap_image.png");
		}
	  
		async void AddPictureClicked(object sender, EventArgs e)
		{
		  // Disabled while the picker is open so a second tap cannot start another pick before
		  // this one finishes.
		  Image.IsEnabled = false;

		  //added to stop multiple sending of this event
		  var stream = await _photoPickerService.GetImageStreamAsync();

		  // A null stream means nothing was picked; the current image and bytes stay as they are.
		  if (stream != null)
		  {
			// The array is sized from the stream length before reading, so this relies on a stream
			// whose Length is known and fits in an int. A read may return fewer bytes than asked, so
			// reading goes on until the array is full or the stream ends; the stream is closed after.
			using (stream)
			{
				ImageArray = new byte[stream.Length];
				int read, total = 0;
				while (total < ImageArray.Length && (read = await stream.ReadAsync(ImageArray, total, ImageArray.Length - total)) > 0)
					total += read;
			}
			OnPropertyChanged("ImageArray");
		  }

		  Image.IsEnabled = true;
		}

		/// <summary>
		/// Runs for every value change, including ones coming in through the binding, so the image
		/// shows whatever bytes the bound source holds.
		/// </summary>
		private static void ImageArrayChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var imageButton = bindable as ImagePickerButton;
			imageButton.Image.Source = (ImageSource)new ByteArrayImageConverter().Convert(newValue, typeof(ImageSource), null, null);
		}
	}
}

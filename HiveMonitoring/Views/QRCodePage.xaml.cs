/*
 * Scans a QR code when the page appears and checks that it is an install link on one of two
 * accepted hosts. If it is, the key taken from the link is passed to the server client manager. A
 * cancelled scan, which gives null, goes straight back to the main route. Any other failure shows
 * an error alert before going back.
 */
using System;
using System.CodeDom.Compiler;
using HiveMonitoring.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
	[XamlFilePath("Views/QRCodePage.xaml")]
	public partial class QRCodePage : ContentPage
	{
		private string _scannedApiKey;
		
		public QRCodePage()
		{
			InitializeComponent();
		}

		private async void QRCodePage_OnAppearing(object sender, EventArgs e)
		{
			// The field stays set from the moment the scan result arrives until it is reset just
			// before leaving, so an Appearing event in that window starts no second scan.
			if (_scannedApiKey != null)
			{
				return;
			}

			_scannedApiKey = await DependencyService.Get<IQrCodeScanner>().ScanAsync();
			if (_scannedApiKey == null)
			{
				await Shell.Current.GoToAsync("//main");
				return;
			}
			
			try
			{
				var uri = new Uri(_scannedApiKey);
				if (!IsHostOrSubdomainOf(uri.Host, "apiaryvendor.example") && !IsHostOrSubdomainOf(uri.Host, "pollinatorcause.example"))
				{
					throw new InvalidOperationException();
				}

				// A path of /install/abc splits into "", "install" and "abc", so the key is
				// segment 2; a shorter path throws and ends in the alert.
				var segments = uri.PathAndQuery.Split('/');
				if (segments[1] != "install" || string.IsNullOrEmpty(segments[2]))
				{
					throw new InvalidOperationException();
				}

				await Managers.ServerClientManager.Instance.ChangeApiKey(segments[2], true);
			}
			catch (Exception)
			{
				await DisplayAlert("lblError".Translate(), "msgBadApiKey".Translate(), "OK");
			}

			_scannedApiKey = null;
			await Shell.Current.GoToAsync("//main");
		}

		private static bool IsHostOrSubdomainOf(string host, string domain)
		{
			// This matches the domain itself or a dot-separated subdomain such as sub.x for x; a
			// host like notx does not match.
			return string.Equals(host, domain, StringComparison.OrdinalIgnoreCase)
				|| host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
		}
	}
}

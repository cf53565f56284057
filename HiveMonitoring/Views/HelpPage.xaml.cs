/*
 * Code-behind for a help page that only loads its XAML layout.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
	[XamlFilePath("Views/HelpPage.xaml")]
	public partial class HelpPage : ContentPage
	{
		public HelpPage()
		{
			InitializeComponent();
		}
	}
}

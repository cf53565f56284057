/*
 * Code-behind for a settings page whose constructor only loads the layout declared in its XAML.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    [XamlFilePath("Views/SettingsPage.xaml")]
    public partial class SettingsPage : ContentPage
    { 
        public SettingsPage()
        {
            InitializeComponent();
        }
    }
}

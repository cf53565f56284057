/*
 * Shell root page that App sets as MainPage; its layout comes from the XAML that
 * InitializeComponent loads.
 */
using HiveMonitoring.Views;
using HiveMonitoring.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}

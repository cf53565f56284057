/*
 * Lists apiaries, with a button per row opening its hives and taps opening the apiary editor.
 */
using HiveMonitoring.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApiariesPage : ContentPage
    {
        public ApiariesPage()
        {
            InitializeComponent();
        }

        private void ImageButton_OnClicked(object sender, System.EventArgs e)
        {
            // Rows bind to ApiaryViewModel; any other context is ignored.
            var dto = ((VisualElement)sender).BindingContext as ApiaryViewModel;
            if (dto == null)
            {
                return;
            }

            Navigation.PushAsync(new ApHivesPage(dto));
        }

        private void AddApiaryClicked(object sender, System.EventArgs e)
        {
            // Null asks the editor to create a new apiary.
            Navigation.PushAsync(new EditOrCreateApiary(null));
        }

        private void ApiaryTapped(object sender, ItemTappedEventArgs e)
        {
            // A tap on a row edits that apiary instead of opening its hives.
            Navigation.PushAsync(new EditOrCreateApiary((ApiaryViewModel)e.Item));
        }
    }
}

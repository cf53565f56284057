using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using HiveServer.Client.Dtos;
using HiveMonitoring.Managers;
using HiveMonitoring.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApHivesPage : ContentPage
    {
        private readonly ApiaryManager _apiaryManager = ApiaryManager.Instance;
        /// <summary>
        /// Used both to re-find the apiary after changes and as the target apiary when creating or
        /// editing hives.
        /// </summary>
        private readonly long _apiaryId;
        public string ApiaryName { get; }
        public ObservableCollection<ApHiveDto> Hives { get; }
        public ApHivesPage(ApiaryViewModel apiary)
        {
            InitializeComponent();
            _apiaryId = apiary.ApiaryDto.Id;
            _apiaryManager.ApiariesChanged += ApiariesChanged;
            ApiaryName = apiary.ApiaryName;
            Hives = new ObservableCollection<ApHiveDto>(GetOrderedDtos(apiary.ApiaryHives));
            BindingContext = this;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Popped off the navigation stack, the page stops following the apiaries, so the manager
            // doesn't keep it alive and rebuilding its list.
            if (Parent == null)
                _apiaryManager.ApiariesChanged -= ApiariesChanged;
        }

        private void ApiariesChanged(object sender, PropertyChangedEventArgs e)
        {
            // Clearing first means a deleted apiary leaves the list empty instead of showing stale
            // hives.
            Hives.Clear();
            // SingleOrDefault throws if two apiaries share the id.
            var apiary = _apiaryManager.Apiaries.SingleOrDefault(a => a.ApiaryDto.Id == _apiaryId);
            if (apiary == null)
            {
                return;
            }
            foreach (var hive in GetOrderedDtos(apiary.ApiaryHives))
            {
                Hives.Add(hive);
            }
            // Raised after the per-item collection notifications so bindings to the Hives property
            // itself refresh too.
            OnPropertyChanged(nameof(Hives));
        }

        private ApHiveDto[] GetOrderedDtos(ApiaryHiveDto[] dtos)
        {
            if (dtos == null || !dtos.Any())
            {
                return Array.Empty<ApHiveDto>();
            }

            // OrderBy uses the current culture's string comparison, which follows the culture App
            // sets at startup; null names sort first.
            return dtos.Select(d => d.ApHive).OrderBy(ht => ht.Name).ToArray();
        }

        private void InspectionsClicked(object sender, EventArgs e)
        {
            // The tapped button's BindingContext is its list row; anything that isn't an ApHiveDto
            // is ignored.
            var dto = ((VisualElement)sender).BindingContext as ApHiveDto;
            if (dto == null)
            {
                return;
            }
            Navigation.PushAsync(new InspectionsPage(dto));
        }

        private void HarvestsClicked(object sender, EventArgs e)
        {
            var dto = ((VisualElement)sender).BindingContext as ApHiveDto;
            if (dto == null)
            {
                return;
            }
            Navigation.PushAsync(new HarvestsPage(dto));
        }

        private void TodosClicked(object sender, EventArgs e)
        {
            var dto = ((VisualElement)sender).BindingContext as ApHiveDto;
            if (dto == null)
            {
                return;
            }
            Navigation.PushAsync(new TodosPage(dto));
        }

        private void AddHiveClicked(object sender, EventArgs e)
        {
            // A null hive tells the edit page to create a new hive in this apiary.
            Navigation.PushAsync(new EditOrCreateApHive(null, _apiaryId));
        }

        private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The tapped item comes from Hives, so the cast holds.
            Navigation.PushAsync(new EditOrCreateApHive((ApHiveDto)e.Item, _apiaryId));
        }
    }
}

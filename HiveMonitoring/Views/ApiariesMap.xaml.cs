/*
 * Shows every apiary that has a position as a pin on a map built on the first appearance. The map
 * is centred on the device's last known location, or on the first positioned apiary if that is
 * unavailable, with a 50 km radius. While no apiary has a position, a placeholder layout is shown
 * and setup is retried on each appearance.
 */
using System;
using System.Linq;
using HiveMonitoring.Managers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApiariesMap : ContentPage
    {
        private static readonly Distance DefaultDisplayRadius = Distance.FromKilometers(50);
        private Map _map;
        private bool _initialized;

        public ApiariesMap()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setup runs on the first appearance with a positioned apiary; later appearances reuse the
        /// map and pins built here.
        /// </summary>
        private async void ApiariesMap_OnAppearing(object sender, EventArgs e)
        {
            if (_initialized)
            {
                return;
            }
            if (!ApiaryManager.Instance.Apiaries.Any(a => a.Position.HasValue))
            {
                NoApiariesLayout.IsVisible = true;
                return;
            }
            // Set before the await so an appearance during location lookup returns early instead
            // of building a second map.
            _initialized = true;
            NoApiariesLayout.IsVisible = false;
            var centreSet = false;
            var mapCentre = new Position(0, 0);
            try
            {
                // Permission or platform errors are swallowed; they only mean the apiary fallback
                // is used.
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location != null)
                {
                    mapCentre = new Position(location.Latitude,location.Longitude );
                    centreSet = true;
                }
            }
            catch
            {
                // ignored
            }
            if (!centreSet)
            {
                // Falls back to the first apiary with a position, in the manager's list order.
                var first = ApiaryManager.Instance.Apiaries.First(a => a.Position.HasValue);
                mapCentre = first.Position.Value;
            }

            _map = new Map(MapSpan.FromCenterAndRadius(mapCentre, DefaultDisplayRadius));

            _map.Pins.Clear();
            foreach (var apiary in ApiaryManager.Instance.Apiaries)
            {
                if (apiary.Position.HasValue)
                {
                    _map.Pins.Add(new Pin()
                    {
                        Position = apiary.Position.Value,
                        Label = apiary.ApiaryName
                    });
                }
            }
            _map.IsShowingUser = true;

            // Added to the grid only after the centre and pins are set.
            MapGrid.Children.Add(_map);
        }

        private async void Button_OnClicked(object sender, EventArgs e)
        {
            // The absolute "//" route switches to the apiaries section rather than pushing onto
            // the map's stack.
            await Shell.Current.GoToAsync("//apiaries");
        }
    }
}

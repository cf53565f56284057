using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Controls
{
    /// <summary>
    /// Location picker control, allowing a user to designate a location on a user-populated map
    /// </summary>
    public partial class LocationPicker : ContentView
    {
        /// <summary>
        /// The position selected by the user and bound to this Control
        /// </summary>
        public static BindableProperty PositionProperty = BindableProperty.Create(nameof(Position),
            typeof(Position?),
            typeof(LocationPicker),
            null,
            BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets the Position (used to pass a Position into this Control and send a Position back to the parent).
        /// Effectively the same as setting the BindingContext, except setting the BindingContext will overwrite the
        /// contents of this container's BindingContext in all of the Children - there is no way to distinguish which
        /// objects in the BindingContext belong to the parent and which belong to the child. This allows the caller
        /// to explicitly identify a specific property that is to be bound to the child's BindingContext.
        /// </summary>
        public Position? Position
        {
            get => (Position?)GetValue(PositionProperty);
            set
            {
                if (Position == value)
                {
                    return;
                }

                SetValue(PositionProperty, value);
                OnPropertyChanged();
            }
        }
        
        // Event sent when the user clicks the OK button on the control
        public event EventHandler Closed;
        
        private Map _map;
        private string _pinLabel;

        private static readonly Distance DefaultDisplayRadius = Distance.FromKilometers(50);

        public LocationPicker()
        {
            InitializeComponent();
            IsVisible = false;
        }

        /// <summary>
        /// Activate Location Picker control
        /// </summary>
        /// <param name="pinLabel"></param>
        public async Task Activate(string pinLabel)
        {
            _pinLabel = pinLabel ?? string.Empty;
                        
            // A default Position (0,0) counts as unset, so a hive stored at exactly 0,0 opens on
            // the device location instead.
            if (Position.HasValue && Position.Value != new Position())
            {
                // Initialize map to be at the given position (Latitude/Longitude)
                _map = new Map(MapSpan.FromCenterAndRadius(Position.Value, DefaultDisplayRadius));

                // Add a pin to the current Position (Latitude/Longitude)
                _map.Pins.Add(new Pin()
                {
                    Position = Position.Value,
                    Label = _pinLabel
                });
            }
            else
            {
                // Get the current device location
                try
                {
                    var location = await Geolocation.GetLastKnownLocationAsync();
                    // If the last known location is null, reading Latitude throws and the catch
                    // below builds the default map.
                    _map = new Map(MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude), DefaultDisplayRadius));
                }
                catch
                {
                    // Any failure, such as a missing permission, falls back to a map with no pin
                    // and no chosen centre.
                    _map = new Map();
                }
            }

            // Map Properties
            _map.IsShowingUser = true;

            // Add the map displayed on the page 
            _map.MapClicked += Map_OnMapClicked;
            // Each call adds a fresh map, and OkClicked removes only the current one, so Activate
            // and OkClicked are meant to alternate.
            MapGrid.Children.Add(_map);

            // Display
            IsVisible = true;
        }

        /// <summary>
        /// Setting Position here writes the tapped point back to the parent through the two-way
        /// binding, and replaces any earlier pin.
        /// </summary>
        private void Map_OnMapClicked(object sender, MapClickedEventArgs e)
        {
            // Set the location on the parent
            Position = e.Position;

            // Move the pin
            _map.Pins.Clear();
            _map.Pins.Add(new Pin()
            {
                Position = e.Position,
                Label = _pinLabel
            });
        }
        
        /// <summary>
        /// Position already holds the last tap when Closed fires, so handlers can read the chosen
        /// location.
        /// </summary>
        private void OkClicked(object sender, EventArgs e)
        {            
            // Remove the map from the page
            MapGrid.Children.Remove(_map);
            IsVisible = false;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}

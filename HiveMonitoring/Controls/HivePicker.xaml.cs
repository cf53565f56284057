using System;
using HiveMonitoring.Managers;
using HiveMonitoring.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Controls
{
    /// <summary>
    /// Hive picker for selecting a selected hive, or navigating to the new/edit hive pages
    /// </summary>
    public partial class HivePicker : ContentView
    {
        /// <summary>
        /// Raised only after a hive is tapped, never by Toggle or Deactivate.
        /// </summary>
        public event EventHandler HiveChanged;
        
        /// <inheritdoc />
        /// <summary>
        /// Constructor
        /// </summary>
        public HivePicker()
        {
            InitializeComponent();

            IsVisible = false;
        }

        private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The selection is stored before HiveChanged fires, so handlers read the new hive from
            // HiveManager.
            HiveManager.Instance.SelectedHive = (HiveViewModel)e.Item;
            HiveChanged?.Invoke(this, EventArgs.Empty);
            Deactivate();
        }
        
        public void Toggle()
        {
            IsVisible = !IsVisible;
        }

        public void Deactivate()
        {
            IsVisible = false;
        }
    }
}

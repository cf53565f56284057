/*
 * Page with battery and signal graphs that follows the same refresh pattern. Loading events from
 * the shared graph storage drive the spinner, a picked interval is sent to both graphs, and only a
 * pull made by the user refreshes the hive and both graphs. The lock flag keeps a spinner turned
 * on by loading from starting a second refresh.
 */
using System;
using HiveMonitoring.Controls;
using HiveMonitoring.Managers;
using HiveMonitoring.Services;
using Xamarin.Forms;

namespace HiveMonitoring.Views
{
    public partial class BatteryPage : ContentView
    {
        /// <summary>
        /// Holds the last loading state applied to the spinner, and is true while loading is in
        /// progress.
        /// </summary>
        private bool _lockForceRefresh = false;

        public BatteryPage()
        {
            InitializeComponent();

            GraphDataStorageService.Instance.LoadingStatusChanged += InstanceOnLoadingStatusChanged;
        }

        private void InstanceOnLoadingStatusChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // Skips updates that match the spinner's current state.
            if (RefreshView.IsRefreshing != e.Loading)
            {
                // Updated before the spinner, since turning the spinner on raises Refreshing at
                // once.
                _lockForceRefresh = e.Loading;
                RefreshView.IsRefreshing = e.Loading;
            }
        }

        void IntervalPicker_OnIntervalClicked(object sender, IntervalChangedEventArgs e)
        {
            GraphBattery.ChangeInterval(e.SelectedInterval, false);
            GraphSignal.ChangeInterval(e.SelectedInterval, false);
        }

        void RefreshView_OnRefreshing(object sender, EventArgs e)
        {
            // Ignores the Refreshing event raised by the loading-driven spinner.
            if (_lockForceRefresh)
                return;
            
            HiveManager.Instance.Refresh(false);
            GraphBattery.ForceRefresh();
            GraphSignal.ForceRefresh();
        }
    }
}

/*
 * Shows two graphs that share one interval picker and one pull-to-refresh, and mirrors the graph
 * storage service's loading state in the refresh indicator.
 */
using System;
using HiveMonitoring.Controls;
using HiveMonitoring.Managers;
using HiveMonitoring.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnvironmentPage : ContentView
    {
        /// <summary>
        /// Set while storage reports loading, so the Refreshing event raised when the handler below
        /// sets IsRefreshing starts no second reload.
        /// </summary>
        private bool _lockForceRefresh;

        public EnvironmentPage()
        {
            InitializeComponent();

            GraphDataStorageService.Instance.LoadingStatusChanged += InstanceOnLoadingStatusChanged;
        }

        private void InstanceOnLoadingStatusChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // The indicator and the lock change only on a mismatch; a repeated loading state
            // changes nothing.
            if (RefreshView.IsRefreshing != e.Loading)
            {
                _lockForceRefresh = e.Loading;
                RefreshView.IsRefreshing = e.Loading;
            }
        }

        private void IntervalPicker_OnIntervalClicked(object sender, IntervalChangedEventArgs e)
        {
            // Both graphs always switch to the same picked interval.
            GraphCcs.ChangeInterval(e.SelectedInterval, false);
            GraphCo2.ChangeInterval(e.SelectedInterval, false);
        }

        private void RefreshView_OnRefreshing(object sender, EventArgs e)
        {
            if (_lockForceRefresh) return;
            HiveManager.Instance.Refresh(false);
            GraphCcs.ForceRefresh();
            GraphCo2.ForceRefresh();
        }
    }
}

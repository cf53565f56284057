/*
 * Keeps the pull-to-refresh spinner in step with the shared graph data loading state, and on a
 * user pull refreshes the hive data and forces both graphs to reload; interval picks go to both
 * graphs alike.
 */
using System;
using HiveMonitoring.Controls;
using HiveMonitoring.Managers;
using HiveMonitoring.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    public partial class PositionPage
    {
        /// <summary>
        /// Mirrors the storage service's loading flag so that the Refreshing event raised when code
        /// shows the spinner does not start another refresh.
        /// </summary>
        private bool _lockForceRefresh;

        public PositionPage()
        {
            InitializeComponent();
            GraphDataStorageService.Instance.LoadingStatusChanged += InstanceOnLoadingStatusChanged;
        }
        
        private void InstanceOnLoadingStatusChanged(object sender, LoadingStateChangedEventArgs e)
        {
            if (RefreshView.IsRefreshing != e.Loading)
            {
                _lockForceRefresh = e.Loading;
                RefreshView.IsRefreshing = e.Loading;
            }
        }
        
        private void IntervalPicker_OnIntervalClicked(object sender, IntervalChangedEventArgs e)
        {
            GraphAcc.ChangeInterval(e.SelectedInterval);
            GraphMag.ChangeInterval(e.SelectedInterval);
        }
        
        private void RefreshView_OnRefreshing(object sender, EventArgs e)
        {
            if (_lockForceRefresh) return;

            HiveManager.Instance.Refresh();
            GraphAcc.ForceRefresh();
            GraphMag.ForceRefresh();
        }
    }
}

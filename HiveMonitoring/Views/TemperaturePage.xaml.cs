/*
 * Ties the spinner to the graph data loading state and, on a user pull, refreshes the hive data
 * and forces both graphs to reload; a picked interval is applied to both graphs.
 */
using System;
using HiveMonitoring.Controls;
using HiveMonitoring.Managers;
using HiveMonitoring.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    public partial class TemperaturePage
    {
        private bool _lockForceRefresh;

        public TemperaturePage()
        {
            InitializeComponent();
            GraphDataStorageService.Instance.LoadingStatusChanged += InstanceOnLoadingStatusChanged;
        }
        
        private void InstanceOnLoadingStatusChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // Acts only on a real change; the lock is set first because turning the spinner on
            // from code raises Refreshing, which must then return early.
            if (RefreshView.IsRefreshing != e.Loading)
            {
                _lockForceRefresh = e.Loading;
                RefreshView.IsRefreshing = e.Loading;
            }
        }
        
        private void IntervalPicker_OnIntervalClicked(object sender, IntervalChangedEventArgs e)
        {
            GraphTemperature.ChangeInterval(e.SelectedInterval);
            GraphHumidity.ChangeInterval(e.SelectedInterval);
        }
        
        private void RefreshView_OnRefreshing(object sender, EventArgs e)
        {
            if (_lockForceRefresh) return;
            
            HiveManager.Instance.Refresh();
            GraphTemperature.ForceRefresh();
            GraphHumidity.ForceRefresh();
        }
    }
}

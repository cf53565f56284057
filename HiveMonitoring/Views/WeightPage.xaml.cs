/*
 * Shows the spinner while graph data is loading, and on a user pull refreshes the hive data and
 * forces both graphs to reload; a picked interval is passed to both graphs.
 */
using System;
using HiveMonitoring.Controls;
using HiveMonitoring.Managers;
using HiveMonitoring.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    public partial class WeightPage
    {
        private bool _lockForceRefresh;
        public WeightPage()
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
            GraphWeight.ChangeInterval(e.SelectedInterval);
            GraphPressure.ChangeInterval(e.SelectedInterval);
        }
        
        private void RefreshView_OnRefreshing(object sender, EventArgs e)
        {
            // Skips work while loading is under way, since that pull either came from code showing
            // the spinner or would overlap a running load.
            if (_lockForceRefresh) return;
            
            HiveManager.Instance.Refresh();
            GraphWeight.ForceRefresh();
            GraphPressure.ForceRefresh();
        }
    }
}

/*
 * Refreshes the hive data on a pull and keeps the spinner shown until the hive manager raises
 * RefreshEnded, ignoring pulls in between.
 */
using System;
using HiveMonitoring.Managers;
using HiveMonitoring.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    public partial class StatusPage
    {
        private bool _lockForceRefresh;
        
        public StatusPage()
        {
            InitializeComponent();
            HiveManager.Instance.RefreshEnded += InstanceOnRefreshEnded;
        }
        
        private void InstanceOnRefreshEnded(object sender, System.ComponentModel.RefreshEventArgs e)
        {
            _lockForceRefresh = false;
            RefreshView.IsRefreshing = false;
        }
        
        private void RefreshView_OnRefreshing(object sender, EventArgs e)
        {
            if (_lockForceRefresh) return;
            // Set before Refresh so a pull during a running refresh is dropped until RefreshEnded
            // clears the flag.
            _lockForceRefresh = true;
            HiveManager.Instance.Refresh();
        }
    }
}

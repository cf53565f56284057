/*
 * Shows a bar chart of the selected hive's frequency data, averaged over a date range. A hive
 * change, an interval pick, either date picker or pull-to-refresh all lead to ChangeInterval.
 * ChangeInterval loads the FFT and amplitude series from the graph storage service into PlotData.
 * The Plot property then turns that data into bars, each the mean over samples of FFT count times
 * amplitude. The storage service's loading state drives the refresh indicator, and a lock flag
 * keeps that indicator change from starting another forced load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HiveMonitoring.Controls;
using HiveMonitoring.Enums;
using HiveMonitoring.Extensions;
using HiveMonitoring.Managers;
using HiveMonitoring.Models;
using HiveMonitoring.Services;
using HiveServer.Client.Enums;
using HivePlots;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FrequencyBarPage : ContentView
    {
        /// <summary>
        /// Only these two series are requested, and a sample counts toward the bars only when it
        /// has both.
        /// </summary>
        private static readonly GraphAttribute[] Attributes = new[]
        {
            GraphAttribute.FFT,GraphAttribute.Amplitude
        };

        private readonly GraphDataStorageService _graphStorageService = GraphDataStorageService.Instance;

        private readonly HiveManager _hiveManager = HiveManager.Instance;
        private PlotData<PlotValue> _plotData;

        private bool _lockForceRefresh;

        public FrequencyBarPage()
        {
            InitializeComponent();

            BindingContext = this;

            // The default interval is read once here, so every hive change resets the range to it,
            // not to the last picked interval.
            var interval = Settings.Instance.GetDefaultGraphInterval(Resources["SettingsId"].ToString());

            _hiveManager.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName != nameof(_hiveManager.SelectedHive)) return;
                PickerStart.Date = DateTime.Now - interval.IntervalToTimeSpan();
                PickerEnd.Date = DateTime.Now;
                ChangeInterval(PickerStart.Date, PickerEnd.Date);
            };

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

        public PlotData<PlotValue> PlotData
        {
            get => _plotData;
            private set
            {
                // Skips the notifications for the same object, but ChangeInterval raises them
                // again anyway, so bars recompute even when an identical result comes back.
                if (Equals(PlotData, value)) return;
                _plotData = value;
                OnPropertyChanged("Plot");
                OnPropertyChanged("PlotData");
            }
        }

        public IPlotBarSource Plot => PlotData?.GetBarSource(plotData =>
        {
	        if (plotData == null) return new IPlotBar[] {};

            // The first sample that has interval counts and a frequency value sets how many bars
            // there are; later samples are read at those indices.
            var valueObj = plotData.Data?.FirstOrDefault(value => value.Values[GraphAttribute.FFT] != null && value.Values[GraphAttribute.Amplitude] != null);

            // No sample with both values, or one equal to PlotValue.Empty, yields an empty chart.
            if (!(valueObj != null && !valueObj.Equals(PlotValue.Empty)))
                return new IPlotBar[] {};

            // The first qualifying sample fixes the bar count; every later sample is read only up
            // to this length.
            var length = ((int[]) valueObj.Value.Values[GraphAttribute.FFT]).Length;

            // One zero-filled running sum per bar.
            var sumBars = new List<float>(new float[length]);

            var cnt = 0;

            var list = new List<PlotBar>();

            foreach (var data in plotData.Data)
                if (data.Values[GraphAttribute.Amplitude] != null && data.Values[GraphAttribute.FFT] != null)
                {
                    // Each count is weighted by its sample's amplitude: counts [2,4] at amplitude
                    // 0.5 plus [4,0] at 1.0 give sums [5,2], and dividing by 2 samples gives bars
                    // [2.5,1].
                    var avrg = (float) data.Values[GraphAttribute.Amplitude];
                    var bars = (int[]) data.Values[GraphAttribute.FFT];

                    cnt++;

                    for (var i = 0; i < length; i++) sumBars[i] += bars[i] * avrg;
                }

            // cnt is at least 1 here, because the sample found above passes the same test in the
            // loop.
            for (var i = 0; i < length; i++)
                list.Add(plotData.GetBar(sumBars[i] / cnt, System.Drawing.Color.Orange));

            return list.ToArray();
        });

        /// <summary>
        /// Equal start and end dates count as invalid, and they load nothing.
        /// </summary>
        private bool DatesAreValid => PickerStart.Date < PickerEnd.Date;

        private void IntervalPicker_OnIntervalClicked(object sender, IntervalChangedEventArgs e)
        {
            // Interval picks are ignored until a hive is selected.
            if (_hiveManager.SelectedHive == null) return;
            PickerStart.Date = DateTime.Now - e.SelectedInterval.IntervalToTimeSpan();
            PickerEnd.Date = DateTime.Now;
            ChangeInterval(PickerStart.Date, PickerEnd.Date);
        }

        /// <summary>
        /// force is passed through to the storage service; only pull-to-refresh sets it.
        /// </summary>
        private async void ChangeInterval(DateTime start, DateTime end, bool force = false)
        {
            if (_hiveManager.SelectedHive == null) return;

            try
            {
                PlotData = await _graphStorageService.GetPlotDataAsync(_hiveManager.SelectedHive.Id, Attributes,
                    start.ToUnixTime(), end.ToUnixTime(), force);
            }
            catch (Exception ex)
            {
                // As in MultiGraphView: a failed load keeps the previous data and shows an alert.
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("lblError".Translate(), "msgError".Translate(), "Ok");
            }

            // Raised whether the load succeeded or not, so the chart redraws from whatever
            // PlotData now holds.
            OnPropertyChanged("Plot");
            OnPropertyChanged("PlotData");
        }

        private void DatePickerEnd_OnDateSelected(object sender, DateChangedEventArgs e)
        {
            if (!DatesAreValid) return;

            // Keeps the start at least one day before the end, and pulls an already later start
            // back to that limit before loading.
            PickerStart.DatePickerElement.MaximumDate = PickerEnd.Date - TimeSpan.FromDays(1);
            if (PickerStart.Date > PickerStart.DatePickerElement.MaximumDate)
                PickerStart.Date = PickerStart.DatePickerElement.MaximumDate;

            ChangeInterval(PickerStart.Date, PickerEnd.Date);
        }

        private void DatePickerStart_OnDateSelected(object sender, DateChangedEventArgs e)
        {
            // Only the end picker adjusts the start picker's limit; a start change just reloads.
            if (!DatesAreValid) return;

            ChangeInterval(PickerStart.Date, PickerEnd.Date);
        }

        private void RefreshView_OnRefreshing(object sender, EventArgs e)
        {
            // While storage is already loading, the indicator set by the handler above must not
            // trigger a forced reload.
            if (_lockForceRefresh) return;
            HiveManager.Instance.Refresh(false);
            ChangeInterval(PickerStart.Date, PickerEnd.Date, true);
        }
    }
}

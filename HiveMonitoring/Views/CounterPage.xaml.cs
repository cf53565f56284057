/*
 * Shows bee in and out counts per gate, summed over every hive in the graph control's plot data,
 * together with in, out and overall totals. The view is its own BindingContext, so the XAML binds
 * straight to the count arrays and totals. When the graph raises PropertyChanged for PlotData, the
 * arrays are reset and refilled from each hive's CountsInAll and CountsOutAll arrays, and then
 * every dependent binding is notified. Pull-to-refresh asks the hive manager and the graph to
 * reload. The storage service's loading status drives the refresh spinner, and a flag stops that
 * programmatic spinner from starting another reload.
 */
using System;
using System.ComponentModel;
using System.Linq;
using HiveMonitoring.Models;
using HiveMonitoring.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HiveMonitoring.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CounterPage : ContentView
    {
        /// <summary>
        /// Both count arrays hold this many entries, and each hive's arrays must hold at least this
        /// many, because the sum loops read indexes 0 to 11.
        /// </summary>
        private const int GatesCount = 12;

        // UI binding variables
        public int InTotal => InCounts.Sum();
        /// <summary>
        /// The totals are computed with Linq on every read and are not stored, so anything that
        /// changes the arrays must raise change notifications for them.
        /// </summary>
        public int OutTotal => OutCounts.Sum();
        public int TotalCount => InTotal + OutTotal;

        /// <summary>
        /// True while the storage service reports loading, so the Refreshing handler does nothing
        /// while the spinner is shown for a load it did not start.
        /// </summary>
        private bool _lockForceRefresh = false;

        private int[] _inCounts = new int[GatesCount];
        private int[] _outCounts = new int[GatesCount];

        public int[] InCounts
        {
            get => _inCounts;
            set
            {
                // Arrays compare by reference here, so assigning the same instance raises nothing,
                // and in-place edits to an element never notify by themselves.
                if (Equals(InCounts, value))
                    return;

                _inCounts = value;
                OnPropertyChanged(nameof(InTotal));
                OnPropertyChanged(nameof(TotalCount));
                OnPropertyChanged(nameof(InCounts));
            }
        }

        public int[] OutCounts
        {
            get => _outCounts;
            set
            {
                if (Equals(OutCounts, value))
                    return;

                _outCounts = value;
                OnPropertyChanged(nameof(OutTotal));
                OnPropertyChanged(nameof(TotalCount));
                OnPropertyChanged(nameof(OutCounts));
            }
        }
        
        public CounterPage()
        {
            InitializeComponent();

            // get notification when the graph control has changed data or interval
            GraphCounter.PropertyChanged += GraphOnPropertyChanged;

            BindingContext = this;

            GraphDataStorageService.Instance.LoadingStatusChanged += InstanceOnLoadingStatusChanged;
        }

        private void InstanceOnLoadingStatusChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // The view only acts when the state differs. For example, a report of Loading true
            // while the spinner is off sets the lock and shows the spinner, and a later report of
            // false clears both.
            if (RefreshView.IsRefreshing != e.Loading)
            {
                _lockForceRefresh = e.Loading;
                RefreshView.IsRefreshing = e.Loading;
            }
        }

        private void RefreshView_OnRefreshing(object sender, EventArgs e)
        {
            // Skips the reload when the spinner was turned on by the loading-status handler rather
            // than by the user.
            if (_lockForceRefresh) return;

            Managers.HiveManager.Instance.Refresh(false);
            GraphCounter.ForceRefresh();
        }

        private void GraphOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other graph properties are ignored, so the counts are rebuilt only when new plot
            // data arrives.
            if (e.PropertyName != nameof(GraphCounter.PlotData)) return;

            // clear arrays so we can sum them
            InCounts = new int[GatesCount];
            // The new zero-filled arrays go through the setters and notify at once, so if PlotData
            // or its Data is null, the view shows zeros.
            OutCounts = new int[GatesCount];

            if (GraphCounter.PlotData?.Data == null)  return;

            // For example, if two hives report 3 and 5 entries at gate 0, InCounts[0] becomes 8,
            // and InTotal adds up all 12 gates.
            foreach (var hive in GraphCounter.PlotData.Data)
            {
                // process IN counts
                if (hive.Values.TryGetValue(HiveServer.Client.Enums.GraphAttribute.CountsInAll, out var inCounts) &&
                    inCounts != null)
                {
                    // The dictionary value is only known as an object here, so it must be an int[]
                    // for this cast to succeed.
                    int[] inCountsTyped = (int[])inCounts;

                    for (int i = 0; i < GatesCount; i++)
                    {
                        InCounts[i] += inCountsTyped[i];
                    }
                }

                // process OUT counts
                if (hive.Values.TryGetValue(HiveServer.Client.Enums.GraphAttribute.CountsOutAll, out var outCounts) &&
                    outCounts != null)
                {
                    int[] outCountsTyped = (int[])outCounts;

                    for (int i = 0; i < GatesCount; i++)
                    {
                        OutCounts[i] += outCountsTyped[i];
                    }
                }
            }
            
            // notify UI bindings that data have changed
            OnPropertyChanged(nameof(InCounts));
            // The loop filled the arrays in place, which the setters cannot detect, so the arrays
            // and all three totals are announced again here.
            OnPropertyChanged(nameof(OutCounts));
            OnPropertyChanged(nameof(InTotal));
            OnPropertyChanged(nameof(OutTotal));
            OnPropertyChanged(nameof(TotalCount));
        }

        private void IntervalPicker_OnIntervalClicked(object sender, Controls.IntervalChangedEventArgs e)
        {
            GraphCounter.ChangeInterval(e.SelectedInterval, false);
        }
    }
}

/*
 * A Xamarin.Forms view that plots several graph lines for the currently selected hive. While the
 * view has a parent, it follows the HiveManager and Settings singletons. A hive change reloads
 * data through ChangeInterval, while a settings change only asks bindings to re-read Plot.
 * ChangeInterval fetches PlotData from GraphDataStorageService for every line's attribute. Plot
 * then builds a plot source from just the displayed lines.
 */
namespace HiveMonitoring.Controls
{
    using HiveMonitoring.Enums;
    using HiveMonitoring.Extensions;
    using HiveMonitoring.Managers;
    using HiveMonitoring.Models;
    using HiveMonitoring.Services;
    using HivePlots;
    using HiveServer.Client.Enums;
    using Microsoft.AppCenter.Crashes;
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Xamarin.Forms;

    public partial class MultiGraphView : ContentView
    {
        public static readonly BindableProperty LinesProperty = BindableProperty.Create("Lines", typeof(System.Collections.Generic.IEnumerable<GraphLine>), typeof(MultiGraphView), null);
        /// <summary>
        /// Holds data until the first ChangeInterval replaces it, so Plot has something to read
        /// when bindings first ask for it.
        /// </summary>
        private PlotData<PlotValue> plotData = new PlotData<PlotValue>(1);
        public static readonly BindableProperty SettingsIdProperty = BindableProperty.Create("SettingsId", typeof(string), typeof(MultiGraphView), null);
        private readonly GraphDataStorageService _graphStorageService = GraphDataStorageService.Instance;
        private readonly HiveManager _hiveManager = HiveManager.Instance;
        private bool focusable = true;

        public MultiGraphView()
        {
            this.InitializeComponent();

            // An empty default lets Plot and ChangeInterval enumerate Lines without null checks; a
            // bound value later replaces it through the setter.
            Lines = Lines ?? new ObservableCollection<GraphLine>();

            // Bindings inside the view resolve against this view's own properties, such as Plot.
            BindingContext = this;

            // Both handlers are removed when the view is taken out of its parent (OnParentSet).
            this._hiveManager.PropertyChanged += this.HiveManagerOnPropertyChanged;

            // The lines' unit converters follow Settings, so a unit change redraws the plot.
            Settings.Instance.PropertyChanged += this.SettingsOnPropertyChanged;
        }

        private void HiveManagerOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Other HiveManager properties are ignored. The reload uses the interval currently
                // stored in Settings and does not force it.
                case nameof(HiveManager.SelectedHive):
                    // Change the plot to the new hive's data
                    this.ChangeInterval(this.Interval);
                    break;
            }
        }

        private void SettingsOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args) =>
            this.OnPropertyChanged(nameof(this.Plot));

        /// <summary>
        /// A view taken out of its parent, as the enlarged copy once it is hidden, stops following the
        /// singletons, so they don't keep it alive; put back, it follows them again.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Removing both handlers first keeps subscription single. The constructor already
            // subscribed, so adding again on every parent set would run each handler twice per
            // event.
            this._hiveManager.PropertyChanged -= this.HiveManagerOnPropertyChanged;
            Settings.Instance.PropertyChanged -= this.SettingsOnPropertyChanged;
            if (this.Parent != null)
            {
                this._hiveManager.PropertyChanged += this.HiveManagerOnPropertyChanged;
                Settings.Instance.PropertyChanged += this.SettingsOnPropertyChanged;
            }
        }

        public bool Focusable
        {
            get { return this.focusable; }
            set
            {
                if (this.focusable == value)
                {
                    return;
                }

                this.focusable = value;
                this.OnPropertyChanged();
            }
        }

        public GraphInterval Interval
        {
            // Nothing is cached here: the interval is looked up by SettingsId on every read, which
            // is why the SettingsId setter raises a change for Interval.
            get { return Settings.Instance.GetDefaultGraphInterval(this.SettingsId); }
        }

        public System.Collections.Generic.IEnumerable<GraphLine> Lines
        {
            get { return (System.Collections.Generic.IEnumerable<GraphLine>)this.GetValue(LinesProperty); }
            set
            {
                // Setting the same collection again skips the Plot rebuild and notifications.
                if (Equals(this.Lines, value))
                {
                    return;
                }

                this.SetValue(LinesProperty, value);
                this.OnPropertyChanged(nameof(this.Plot));
                this.OnPropertyChanged();
            }
        }

        public string SettingsId
        {
            get { return (string)this.GetValue(SettingsIdProperty); }
            set
            {
                if (string.Equals(this.SettingsId, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.SetValue(SettingsIdProperty, value);
                this.OnPropertyChanged(nameof(this.Interval));
                this.OnPropertyChanged();
            }
        }

        public IPlotLinearSource Plot
        {
            // A new source is built on each read. Each displayed line maps a sample to its time
            // and the converted value of the line's Attribute. Hidden lines are left out here, yet
            // their attributes are still fetched by ChangeInterval.
            get
            {
                // Only get the enabled lines.
                return this.PlotData.GetSource(
                     this.Lines.Where(l => l.Display)
                         .Select(line => this.PlotData.GetSeries(
                             s => (s.Time, line.Convert(s.Values[line.Attribute])), line.Name, line.Color, 2)).ToArray());
            }
        }

        public PlotData<PlotValue> PlotData
        {
            get { return this.plotData; }

            private set
            {
                if (Equals(this.PlotData, value))
                {
                    return;
                }

                this.plotData = value;
                this.OnPropertyChanged(nameof(this.Plot));
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Being async void, callers can't await it, and fetch errors are handled inside. With no
        /// hive selected it returns without raising any change.
        /// </summary>
        public async void ChangeInterval(GraphInterval interval, bool force = false)
        {
            if (this._hiveManager.SelectedHive == null)
            {
                return;
            }

            // For a one-day interval, this requests from one day before now up to a second reading
            // of the current time.
            var fromDate = (DateTime.Now - interval.IntervalToTimeSpan()).ToUnixTime();

            try
            {
                this.PlotData = await this._graphStorageService.GetPlotDataAsync(
                    this._hiveManager.SelectedHive.Id,
                    this.Lines.Select(l => l.Attribute).ToArray(),
                    fromDate,
                    DateTime.Now.ToUnixTime(),
                    force);
            }
            catch (Exception ex)
            {
                // On failure PlotData keeps its previous value. Plot and PlotData are still
                // re-raised after the alert, so the graph redraws the old data.
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("lblError".Translate(), "msgError".Translate(), "Ok");
            }

            // Update the graph
            this.OnPropertyChanged(nameof(this.Plot));
            this.OnPropertyChanged(nameof(this.PlotData));
        }

        public void ForceRefresh()
        {
            // Reloads the current interval like a hive change does, but with force set to true for
            // the storage service.
            this.ChangeInterval(this.Interval, true);
        }

        private void OnFocusRequested(object sender, EventArgs e)
        {
            // Sends this view as the sender, so subscribers can tell which graph asked for focus;
            // Focusable is not checked here.
            MessagingCenter.Send(this, "GraphFocused");
        }

        private void OnTapped(object sender, EventArgs e)
        {
            // A tap gives only visual feedback on MainGrid's background and loads no data.
            this.MainGrid.ChangeBackgroundColorTo(Color.Gray, 250);
        }
    }
}

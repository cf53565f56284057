/*
 * Wraps one hive record from the server as a bindable view model whose properties are mostly
 * display-ready strings or plain pass-through values. Weight and temperature strings are rebuilt
 * whenever the shared Settings reports a change to its Weight or Temperature unit. Voltage and
 * signal strings are computed once in the constructor, using ranges taken from the application
 * resources. The status flag setters write into the record and raise two events, so listeners can
 * follow flag edits on their own. Callers must Dispose the instance to detach it from Settings.
 */
namespace HiveMonitoring.Models
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using HiveMonitoring.Converters;
    using HiveMonitoring.Extensions;
    using HiveServer.Client.Dtos;
    using Xamarin.Forms;

    public class HiveViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The wrapped record. The pass-through getters read it on every access, and the status
        /// flag setters write into it.
        /// </summary>
        readonly HiveDto _dto;
        /// <summary>
        /// Captured once at construction. Its WeightConverter, TemperatureConverter and unit
        /// Descriptions drive the weight and temperature strings.
        /// </summary>
        readonly Settings _settings = Settings.Instance;

        public HiveViewModel(HiveDto dto)
        {
            // The handler is attached to the shared Settings.Instance and detached by Dispose.
            _settings.PropertyChanged += SettingsOnPropertyChanged;

            _dto = dto;

            // Units are applied here from the current settings. Later unit changes reach these
            // strings through SettingsOnPropertyChanged.
            CountWeights();
            CountTemperatures();

            // `as` yields null when a resource is not a Range. The gateway voltage and the outside
            // voltage share the external range; only the inside battery uses the internal one.
            var internalVoltageRange = Application.Current.Resources["InternalVoltageRange"] as Range;
            var externalVoltageRange = Application.Current.Resources["ExternalVoltageRange"] as Range;
            var signalRange = Application.Current.Resources["SignalRange"] as Range;
            // The GSM range is used only for the gateway signal. The inside and outside signals
            // share SignalRange.
            var gsmSignalRange = Application.Current.Resources["GsmSignalRange"] as Range;
            var percentageConverter = new PercentageConverter();

            // These six strings are set only here. Unlike the weights and temperatures, they keep
            // the ranges in effect at construction and never raise PropertyChanged.
            VbatGw = _dto.VbatGw.GetFormattedString(percentageConverter, "%", externalVoltageRange);
            VbatIn = _dto.VbatIn.GetFormattedString(percentageConverter, "%", internalVoltageRange);
            VbatOut = _dto.VbatOut.GetFormattedString(percentageConverter, "%", externalVoltageRange);

            RssiGw = _dto.RssiGw.GetFormattedString(percentageConverter, "%", gsmSignalRange);
            RssiIn = _dto.RssiIn.GetFormattedString(percentageConverter, "%", signalRange);
            RssiOut = _dto.RssiOut.GetFormattedString(percentageConverter, "%", signalRange);
        }

        // Only unit changes matter here, so other Settings properties are ignored.
        void SettingsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyName is compared with the Settings member names. A notification with a null
            // or empty name, which by convention means all properties changed, therefore
            // recomputes neither group.
            if (e.PropertyName == nameof(Settings.Weight))
                CountWeights();

            if (e.PropertyName == nameof(Settings.Temperature))
                CountTemperatures();
        }

        /// <summary>
        /// Stops following the unit settings, so Settings no longer keeps a discarded view model alive.
        /// </summary>
        public void Dispose() => _settings.PropertyChanged -= SettingsOnPropertyChanged;

        #region Properties

        string weight;
        public string Weight {
            get => weight;
            private set
            {
                // Ordinal comparison skips notification when a unit change produces the same text.
                // Every weight and temperature setter uses this same guard.
                if (string.Equals(weight, value, StringComparison.Ordinal))
                    return;

                weight = value;
                OnPropertyChanged();
            }
        }

        string weightToday;
        public string WeightToday
        {
            get => weightToday;
            private set
            {
                if (string.Equals(weightToday, value, StringComparison.Ordinal))
                    return;

                weightToday = value;
                OnPropertyChanged();
            }
        }

        string weightWeek;
        public string WeightWeek
        {
            get => weightWeek;
            private set
            {
                if (string.Equals(weightWeek, value, StringComparison.Ordinal))
                    return;

                weightWeek = value;
                OnPropertyChanged();
            }
        }

        string weightMonth;
        public string WeightMonth
        {
            get => weightMonth;
            private set
            {
                if (string.Equals(weightMonth, value, StringComparison.Ordinal))
                    return;

                weightMonth = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Recomputes all four weight strings with the current converter and unit label. Each goes
        /// through its guarded setter, so between zero and four PropertyChanged events fire, one
        /// per changed value.
        /// </summary>
        void CountWeights()
        {
            Weight = _dto.Weight.GetFormattedString(_settings.WeightConverter, _settings.Weight.Description);
            WeightToday = _dto.WeightToday.GetFormattedString(_settings.WeightConverter, _settings.Weight.Description);
            WeightWeek = _dto.WeightWeek.GetFormattedString(_settings.WeightConverter, _settings.Weight.Description);
            WeightMonth = _dto.WeightMonth.GetFormattedString(_settings.WeightConverter, _settings.Weight.Description);
        }

        string tempIn;
        public string TempIn
        {
            get => tempIn;
            private set
            {
                if (string.Equals(tempIn, value, StringComparison.Ordinal))
                    return;

                tempIn = value;
                OnPropertyChanged();
            }
        }

        string tempOut;
        public string TempOut
        {
            get => tempOut;
            private set
            {
                if (string.Equals(tempOut, value, StringComparison.Ordinal))
                    return;

                tempOut = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Recomputes both temperature strings the same way, raising at most two PropertyChanged
        /// events.
        /// </summary>
        void CountTemperatures()
        {
            TempIn = _dto.TempIn.GetFormattedString(_settings.TemperatureConverter, _settings.Temperature.Description);
            TempOut = _dto.TempOut.GetFormattedString(_settings.TemperatureConverter, _settings.Temperature.Description);
        }

        public string VbatIn { get; }

        public string VbatOut { get; }

        public string VbatGw { get; }

        public string RssiIn { get; }

        public string RssiOut { get; }

        public string RssiGw { get; }

        /// <summary>
        /// Null message lines become empty lines instead of being dropped, so {"a", null, "b"}
        /// gives "a\n\nb". The string is rebuilt on every read.
        /// </summary>
        public string Text => string.Join("\n", _dto.Text.Select(m => m ?? string.Empty));

        /// <summary>
        /// Nothing in this class raises change notifications for this and the other read-only
        /// pass-throughs. Bindings on them do not follow later changes to the record.
        /// </summary>
        public int Id => _dto.Id;

        public string Name => _dto.Name;

        public long ActiveBees => _dto.ActiveBees;

        public long Bees => _dto.Bees;

        public long MotherStatus => _dto.MotherStatus;

        public long Swarming => _dto.Swarming;

        public long Status => _dto.Status;

        public double HumidityIn => _dto.HumidityIn;

        public double? HumidityOut => _dto.HumidityOut;

        public double? Pressure => _dto.Pressure;

        public string Frequency => _dto.Frequency;

        public double Amplitude => _dto.Amplitude;

        public long FftPeak => _dto.FftPeak;

        public string FftShape => _dto.FftShape;

        public long[] Fft => _dto.Fft;

        /// <summary>
        /// Each status flag setter writes to the record, then raises HiveStatusPropertyChanged and
        /// PropertyChanged in that order. Both carry the flag's name, e.g. "Pollen", through
        /// CallerMemberName. Assigning the current value raises neither event.
        /// </summary>
        public bool Pollen {
            get => _dto.Pollen;
            set {
                if (Pollen == value)
                    return;

                _dto.Pollen = value;
                OnStatusPropertyChanged();
                OnPropertyChanged();
            }
        }

        public bool Closed
        {
            get => _dto.Closed;
            set {
                if (Closed == value)
                    return;

                _dto.Closed = value;
                OnStatusPropertyChanged();
                OnPropertyChanged();
            }
        }

        public bool Open
        {
            get => _dto.Open;
            set {
                if (Open == value)
                    return;

                _dto.Open = value;
                OnStatusPropertyChanged();
                OnPropertyChanged();
            }
        }

        public bool Eggs {
            get => _dto.Eggs;
            set {
                if (Eggs == value)
                    return;

                _dto.Eggs = value;
                OnStatusPropertyChanged();
                OnPropertyChanged();
            }
        }

        public bool Mother
        {
            get => _dto.Mother;
            set
            {
                if (Mother == value)
                    return;

                _dto.Mother = value;
                OnStatusPropertyChanged();
                OnPropertyChanged();
            }
        }

        public bool FetusOpened
        {
            get => _dto.FetusOpened;
            set {
                if (FetusOpened == value)
                    return;

                _dto.FetusOpened = value;
                OnStatusPropertyChanged();
                OnPropertyChanged();
            }
        }

        public bool FetusClosed
        {
            get => _dto.FetusClosed;
            set {
                if (FetusClosed == value)
                    return;

                _dto.FetusClosed = value;
                OnStatusPropertyChanged();
                OnPropertyChanged();
            }
        }

        public bool ToCheck
        {
            get => _dto.ToCheck;
            set {
                if (ToCheck == value)
                    return;

                _dto.ToCheck = value;
                OnStatusPropertyChanged();
                OnPropertyChanged();
            }
        }

        public string ProjectName => _dto.ProjectName;

        public long UpFreq => _dto.UpFreq;

        public long Co2 => _dto.Co2;

        public long TVOC => _dto.TVOC;

        public long CCS811I => _dto.CCS811I;

        public long CCS881V => _dto.CCS881V;

        public float AccX => _dto.AccX;

        public float AccY => _dto.AccY;

        public float AccZ => _dto.AccZ;

        public float MagX => _dto.MagX;

        public float MagY => _dto.MagY;

        public float MagZ => _dto.MagZ;

        #endregion

        /// <summary>
        /// Raised only by the status flag setters, so listeners can react to flag edits apart from
        /// other property changes.
        /// </summary>
        public event PropertyChangedEventHandler HiveStatusPropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name. With no subscribers, the
        /// null-conditional call does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnStatusPropertyChanged([CallerMemberName] string propertyName = null)
        {
            HiveStatusPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * A single shared store of user settings, kept in Xamarin.Essentials Preferences as integers. Each
 * unit is stored as its enum int, which also serves as the index into the matching translated
 * list, since these enums hold the values 0 and 1 in order. Setting a unit raises PropertyChanged
 * for the unit and for its converter property. Each converter property builds a new converter from
 * the current unit. Graph intervals are stored separately for each graph id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using HiveMonitoring.Converters;
using HiveMonitoring.Enums;
using HiveMonitoring.Models;
using Xamarin.Essentials;

namespace HiveMonitoring
{
    /// <summary>
    /// User settings kept in Preferences: units and the default interval of each graph.
    /// </summary>
    public class Settings : INotifyPropertyChanged
    {
        public static Settings Instance { get; } = new Settings();

        /// <summary>
        /// These lists are translated once, when Settings is created, so a later change of UI
        /// language does not update them.
        /// </summary>
        public IList<EnumValueDescription> WeightUnits { get; } = Describe<WeightUnit>();
        public IList<EnumValueDescription> TemperatureUnits { get; } = Describe<TemperatureUnit>();

        public EnumValueDescription Weight
        {
            // The stored int serves as the index. For example, Pound is 1, so WeightUnits[1] is
            // returned. A missing key gives 0, which is Kilogram.
            get => WeightUnits[Preferences.Get(nameof(Weight), 0)];
            set => SetUnit(nameof(Weight), value, nameof(WeightConverter));
        }

        public EnumValueDescription Temperature
        {
            get => TemperatureUnits[Preferences.Get(nameof(Temperature), 0)];
            set => SetUnit(nameof(Temperature), value, nameof(TemperatureConverter));
        }

        /// <summary>
        /// A new converter is built on each read, so rereading after the WeightConverter
        /// notification picks up the new unit.
        /// </summary>
        public WeightConverter WeightConverter => new WeightConverter { Unit = (WeightUnit)Weight.Value };
        public TemperatureConverter TemperatureConverter => new TemperatureConverter { Unit = (TemperatureUnit)Temperature.Value };

        public GraphInterval GetDefaultGraphInterval(string id) =>
            (GraphInterval)Preferences.Get("Interval" + id, (int)GraphInterval.Week);

        public void SetDefaultGraphTimeSpan(string id, GraphInterval interval) =>
            Preferences.Set("Interval" + id, (int)interval);

        public event PropertyChangedEventHandler PropertyChanged;

        private void SetUnit(string key, EnumValueDescription value, string converterName)
        {
            // Null, as from a cleared picker, or the unit already stored changes nothing and
            // raises no event.
            if (value == null || Preferences.Get(key, 0) == Convert.ToInt32(value.Value))
                return;

            Preferences.Set(key, Convert.ToInt32(value.Value));
            // The converter's name is raised first, then the key, which is nameof(Weight) or
            // nameof(Temperature), so both converter and unit bindings refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(converterName));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(key));
        }

        /// <summary>
        /// Enum.GetValues returns members sorted by value, which gives the list order the index
        /// lookups rely on.
        /// </summary>
        private static IList<EnumValueDescription> Describe<T>() where T : Enum =>
            Enum.GetValues(typeof(T)).Cast<Enum>()
                .Select(v => new EnumValueDescription { Value = v, Description = EnumToStringConverter.GetTranslation(v) })
                .ToList();
    }
}

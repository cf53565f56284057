/*
 * Holds the settings for one plotted series: which attribute it shows, its color, whether it is
 * drawn, and how its raw values are scaled. Each setter returns early when the value is equal, so
 * property-changed fires only on a real change. Convert runs a value through the optional
 * converter with the current percentage range.
 */
using System;
using Xamarin.Forms;
using HiveMonitoring.Models;
using HiveMonitoring.Converters;
using HiveMonitoring.Extensions;
using HiveServer.Client.Enums;

namespace HiveMonitoring.Controls
{
    public class GraphLine : BindableObject
    {
        /// <summary>
        /// Converter is the only property backed by a bindable property, so it alone can be set
        /// through a binding.
        /// </summary>
        public static readonly BindableProperty ConverterProperty = BindableProperty.Create(nameof(Converter), typeof(IFloatValueConverter), typeof(GraphLine), null, propertyChanged: null);

        private GraphAttribute _attribute;
        private Range _percentageRange;
        private Color _color;
        private bool _display = true;

        public GraphAttribute Attribute
        {
            get => _attribute;
            set
            {
                if (_attribute == value)
                    return;

                _attribute = value;
                // Name is derived from Attribute, so its change is announced as well.
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged();
            }
        }

        public Color Color
        {
            get => _color;
            set
            {
                if (_color == value)
                    return;

                _color = value;
                OnPropertyChanged();
            }
        }

        public bool Display
        {
            get => _display;
            set
            {
                if (_display == value)
                    return;

                _display = value;
                OnPropertyChanged();
            }
        }

        public IFloatValueConverter Converter
        {
            get => (IFloatValueConverter)GetValue(ConverterProperty);
            set
            {
                if (Equals(Converter, value))
                    return;

                SetValue(ConverterProperty, value);
                OnPropertyChanged();
            }
        }

        public Range PercentageRange
        {
            get => _percentageRange;
            set
            {
                if (Equals(_percentageRange, value))
                    return;

                _percentageRange = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The lookup key is "Attr" followed by the attribute's text.
        /// </summary>
        public string Name => $"Attr{Attribute}".Translate();

        /// <summary>
        /// The value must be a boxed float or null, because unboxing does not convert other numeric
        /// types.
        /// </summary>
        public float? Convert(object value) => Converter == null ? (float?)value : Converter.Convert((float?)value, PercentageRange);
    }
}

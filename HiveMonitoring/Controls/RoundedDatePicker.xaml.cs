/*
 * Wraps a Forms DatePicker in a content view. It exposes a two-way bindable Date, defaulting to
 * today, and re-raises the inner picker's selection as DateSelected.
 */
using System;
using Xamarin.Forms;

namespace HiveMonitoring.Controls
{
    public partial class RoundedDatePicker : ContentView
    {
        public static BindableProperty DateProperty =
            BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(RoundedDatePicker), DateTime.Today, BindingMode.TwoWay);

        public DateTime Date
        {
            get => (DateTime)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public DatePicker DatePickerElement => DatePicker;

        public event EventHandler<DateChangedEventArgs> DateSelected;

        public RoundedDatePicker()
        {
            InitializeComponent();
            // A two-way binding to this view's Date keeps both values equal, whichever side
            // changes.
            DatePicker.SetBinding(DatePicker.DateProperty, new Binding(nameof(Date), BindingMode.TwoWay, source: this));
        }

        /// <summary>
        /// The sender becomes this view, so subscribers see the RoundedDatePicker rather than the
        /// inner DatePicker.
        /// </summary>
        private void OnDateSelected(object sender, DateChangedEventArgs e) => DateSelected?.Invoke(this, e);
    }
}

/*
 * Wraps a Xamarin.Forms Picker in a ContentView and exposes its items, selection and display
 * binding on the wrapper. The constructor binds the inner Picker's ItemsSource and SelectedItem to
 * the wrapper's bindable properties of the same name. ItemDisplayBinding has no bindable property
 * and is passed straight to the Picker.
 */
using System.Collections;
using Xamarin.Forms;

namespace HiveMonitoring.Controls
{
    public partial class RoundedPicker : ContentView
    {
        public static BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                nameof(ItemsSource),
                typeof(IList),
                typeof(RoundedPicker),
                propertyChanged: ItemsSourcePropertyChanged);
        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set
            {
                // The property-changed callback calls this setter again with the value just
                // stored, and this early return stops that second call from setting it again.
                if (Equals(ItemsSource, value))
                {
                    return;
                }

                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// TwoWay by default, so a value written here, including one coming back through the inner
        /// Picker's binding, can reach the bound source.
        /// </summary>
        public static BindableProperty SelectedItemProperty =
            BindableProperty.Create(
                nameof(SelectedItem),
                typeof(object),
                typeof(RoundedPicker),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: SelectedItemPropertyChanged);
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set
            {
                if (Equals(SelectedItem, value))
                {
                    return;
                }

                SetValue(SelectedItemProperty, value);
                OnPropertyChanged();
            }
        }

        public BindingBase ItemDisplayBinding
        {
            get => Picker.ItemDisplayBinding;
            set
            {
                if (!ReferenceEquals(Picker.ItemDisplayBinding, value))
                {
                    Picker.ItemDisplayBinding = value;
                }
                // Change notification is raised even when the same binding was assigned.
                OnPropertyChanged();
            }
        }

        public Picker PickerElement => Picker;


        public RoundedPicker()
        {
            // The bindings come after InitializeComponent because the named Picker field is
            // assigned there.
            InitializeComponent();
            // With source: this, each inner property follows the wrapper's property of the same
            // name, and BindingMode.Default uses the mode declared by the Picker's own property.
            Picker.SetBinding(
                Picker.ItemsSourceProperty,
                new Binding(nameof(ItemsSource), BindingMode.Default, source: this));
            Picker.SetBinding(
                Picker.SelectedItemProperty,
                new Binding(nameof(SelectedItem), BindingMode.Default, source: this));
        }

        private static void ItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((RoundedPicker)bindable).ItemsSource = (IList)newValue;
        }

        private static void SelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((RoundedPicker)bindable).SelectedItem = newValue;
        }
    }
}

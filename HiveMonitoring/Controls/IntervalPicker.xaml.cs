/*
 * Builds a row of equal-width buttons, one for each GraphInterval from Start through End, and
 * highlights the one matching the default interval stored under SettingsIdentifier. Changing Start
 * or End rebuilds the whole grid. A tap runs ChangeIntervalCommand, which raises IntervalClicked
 * and saves the choice, while Button_OnClicked recolors the buttons.
 */
using System;
using System.Linq;
using System.Windows.Input;
using HiveMonitoring.Converters;
using HiveMonitoring.Enums;
using HiveMonitoring.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
// ReSharper disable RedundantCast

namespace HiveMonitoring.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IntervalPicker : ContentView
	{
		public static BindableProperty SettingsIdentifierProperty = BindableProperty.Create("SettingsIdentifier", typeof(string), typeof(IntervalPicker), null, BindingMode.OneWay, null, null, null, null, null);

		public string SettingsIdentifier
		{
			get => (string) GetValue(SettingsIdentifierProperty);
			set
			{
				if (string.Equals(SettingsIdentifier, value))
				{
					return;
				}

				var previousValue = SettingsIdentifier;
				// Each read of ChangeIntervalCommand creates a new Command, so the before and
				// after values passed below are different instances.
				var previousCommand = ChangeIntervalCommand;

				SetValue(SettingsIdentifierProperty, value);

				OnPropertyChanged("ChangeIntervalCommand", previousCommand, ChangeIntervalCommand);

				OnPropertyChanged("SettingsIdentifier", previousValue, SettingsIdentifier);
			}
		}

		private GraphInterval _start;

		public GraphInterval Start
		{
			get => _start;
			set
			{
				if (_start == value)
				{
					return;
				}

				var before = Start;
				_start = value;
				OnPropertyChanged(nameof(Start), before, Start);
			}
		}

		private GraphInterval _end = GraphInterval.FiveYears;

		public GraphInterval End
		{
			get => _end;
			set
			{
				if (_end == value)
				{
					return;
				}

				var before = End;
				_end = value;
				OnPropertyChanged(nameof(End), before, End);
			}
		}

		public event IntervalChangedEventHandler IntervalClicked;
		private bool _initialized;
		
		public IntervalPicker()
		{
			InitializeComponent();
			// The control is its own binding context, so bindings inside it resolve against its
			// own properties.
			BindingContext = this;
			RebuildUi();
			// If we already have a value for SettingsIdentifier, we highlight the value read out
			// When Xamarin sets it later, we need to do it again
			PropertyChanged += (sender, args) =>
			{
				// The event comes from SetValue on the bindable property; the three-argument
				// OnPropertyChanged below does not raise it. Only the first identifier change
				// re-reads the setting, because the constructor's highlight may have run before
				// the identifier was set.
				if (args.PropertyName != "SettingsIdentifier" || _initialized) return;
				_initialized = true;
				LoadCurrentValueAndHighlight();
			};
		}

		public void OnPropertyChanged(string propertyName, object before, object after)
		{
			if (propertyName == nameof(Start) || propertyName == nameof(End))
			{
				RebuildUi();
			}
		}

		private void RebuildUi()
		{
			// Old buttons and columns are dropped before rebuilding, so repeated Start or End
			// changes do not pile up buttons.
			MainGrid.Children.Clear();
			MainGrid.ColumnDefinitions = new ColumnDefinitionCollection();

			int index = 0;

			// Steps through the enum's underlying integers, so every value between Start and End
			// gets a column, and index is its column. If End is below Start, no buttons are made.
			for (GraphInterval x = Start; x <= End; ++x, ++index)
			{
				MainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

				var button = new Button
				{
					Text = EnumToStringConverter.GetTranslation(x),
					Command = ChangeIntervalCommand,
					CommandParameter = x,
					Style = (Style)Application.Current.Resources["IntervalButton"]
				};

				MainGrid.Children.Add(button, index, 0);
				// Each tap fires both this handler, which recolors the buttons, and the button's
				// Command, which saves the choice.
				button.Clicked += Button_OnClicked;
			}

			LoadCurrentValueAndHighlight();
		}

		// We have to do it this way, because BindingContext keeps resetting to null, causing
		// us to loose all events and values if we initialize it in OnBindingContextChanged
		private void LoadCurrentValueAndHighlight()
		{
			var interval = Settings.Instance.GetDefaultGraphInterval(SettingsIdentifier);
			MainGrid.Children.Where(b => b is Button).ForEach(b => SetDefaultColor((Button) b));
			// Yields null when the stored interval lies outside Start to End, leaving every button
			// in the default color.
			var selected = MainGrid.Children.SingleOrDefault(c => (c as Button)?.CommandParameter as GraphInterval? == interval);
			if (selected == null)
			{
				return;
			}

			SetHighlightColor((Button) selected);
		}
		
		public ICommand ChangeIntervalCommand => new Command(interval =>
		{
			// The command reads SettingsIdentifier when it runs, not when the button was built,
			// and raises the event before the choice is saved.
			IntervalClicked?.Invoke(this, new IntervalChangedEventArgs((GraphInterval) interval));
			Settings.Instance.SetDefaultGraphTimeSpan(SettingsIdentifier, (GraphInterval) interval);
		});

		private void Button_OnClicked(object sender, EventArgs e)
		{
			MainGrid.Children.Where(b => b is Button).ForEach(b => SetDefaultColor((Button) b));
			SetHighlightColor((Button) sender);
		}

		private void SetDefaultColor(Button btn)
		{
			btn.BackgroundColor = (Color) Application.Current.Resources["BgButton"];
		}

		private void SetHighlightColor(Button btn)
		{
			btn.BackgroundColor = (Color) Application.Current.Resources["BgDark"];
		}
	}

	// Emulating XAML's event arg generation behaviour
	public class IntervalChangedEventArgs : EventArgs
	{
		public GraphInterval SelectedInterval { get; }

		public IntervalChangedEventArgs(GraphInterval interval)
		{
			SelectedInterval = interval;
		}
	}
}

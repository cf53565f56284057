/*
 * Lists one hive's inspections, newest first, and opens the inspection editor for a tapped
 * inspection or with null for a new one. The list is filled once from the hive given to the
 * constructor. It is then rebuilt whenever the shared apiary manager reports a change, by finding
 * the hive again by id. The page binds to itself, so the XAML reads Inspections directly.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Linq;
using HiveMonitoring.Managers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using HiveServer.Client.Dtos;

namespace HiveMonitoring.Views 
{
	[XamlFilePath("Views/InspectionsPage.xaml")]
	public partial class InspectionsPage : ContentPage 
	{
		/// <summary>
		/// Only the id is stored, so refreshes take the hive's current data from the manager rather
		/// than the object passed in.
		/// </summary>
		private readonly long _hiveId;
		private ObservableCollection<InspectionDto> _inspections;
		public ObservableCollection<InspectionDto> Inspections
		{
			get => _inspections;
			set
			{
				// Setting the same collection again raises no change notification.
				if (Equals(Inspections, value))
				{
					return;
				}

				_inspections = value;
				OnPropertyChanged();
			}
		}

		private readonly ApiaryManager _apiaryManager = ApiaryManager.Instance;

		public InspectionsPage(ApHiveDto hive)
		{
			InitializeComponent();
			_hiveId = hive.Id;

			_apiaryManager.ApiariesChanged += ApiariesChanged;
			Inspections = new ObservableCollection<InspectionDto>(GetOrderedDtos(hive.HiveInspections));
			
			BindingContext = this;
		}
		
		protected override void OnParentSet()
		{
			base.OnParentSet();
			// Popped off the navigation stack, the page stops following the apiaries, so the manager
			// doesn't keep it alive and rebuilding its list.
			if (Parent == null)
				_apiaryManager.ApiariesChanged -= ApiariesChanged;
		}

		private void ApiariesChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Emptied first, so the list stays empty if the hive is no longer among the apiaries.
			Inspections.Clear();

			// SingleOrDefault gives null when the hive is absent and throws if the id appears more
			// than once.
			var oHive = _apiaryManager.Apiaries.SelectMany(a => a.ApiaryHives.Select(ah => ah.ApHive)).
				SingleOrDefault(h => h.Id == _hiveId);
			if (oHive == null)
			{
				return;
			}
			
			foreach (var v in GetOrderedDtos(oHive.HiveInspections))
			{
				Inspections.Add(v);
			}
			
			OnPropertyChanged("Inspections");
		}

		private InspectionDto[] GetOrderedDtos(HiveInspectionDto[] dtos)
		{
			if (dtos == null || !dtos.Any())
			{
				return Array.Empty<InspectionDto>();
			}
			
			// Null or empty input gives an empty array; otherwise the inspection with the latest
			// date comes first.
			return dtos.Select(d => d.Inspection).OrderByDescending(ht => ht.Date).ToArray();
		}

		private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			// The tapped item is cast back to its DTO and handed to the editor with the hive id.
			Navigation.PushAsync(new EditOrCreateInspection((InspectionDto)e.Item, _hiveId));
		}

		private void AddInspectionClicked(object sender, EventArgs e)
		{
			Navigation.PushAsync(new EditOrCreateInspection(null, _hiveId));
		}
	}
}

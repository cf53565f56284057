/*
 * Shows one hive's honey harvests, newest first, and opens the harvest editor for a tapped harvest
 * or for a new one. The constructor fills the list from the hive it is given and subscribes to the
 * shared apiary manager's change event. On each change the list is emptied and refilled from the
 * hive found again by id among the manager's apiaries. The page is its own binding context, so the
 * XAML binds to Harvests directly.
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
	[XamlFilePath("Views/HarvestsPage.xaml")]
	public partial class HarvestsPage : ContentPage 
	{
		/// <summary>
		/// Only the id is kept, so each refresh reads the hive's current copy from the manager
		/// instead of the object passed in.
		/// </summary>
		private readonly long _hiveId;
		private ObservableCollection<HoneyHarvestDto> _harvests;
		public ObservableCollection<HoneyHarvestDto> Harvests
		{
			get => _harvests;
			set
			{
				// Assigning the same collection again raises no change notification.
				if (Equals(Harvests, value))
				{
					return;
				}

				_harvests = value;
				OnPropertyChanged();
			}
		}

		private readonly ApiaryManager _apiaryManager = ApiaryManager.Instance;

		public HarvestsPage(ApHiveDto hive)
		{
			InitializeComponent();
			_hiveId = hive.Id;

			_apiaryManager.ApiariesChanged += ApiariesChanged;
			Harvests = new ObservableCollection<HoneyHarvestDto>(GetOrderedDtos(hive.HiveHoneyHarvests));
			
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
			// Clearing comes first, so a hive that has left the apiaries ends up with an empty
			// list.
			Harvests.Clear();

			// SingleOrDefault gives null when no apiary holds the hive and throws when more than
			// one entry has this id.
			var oHive = _apiaryManager.Apiaries.SelectMany(a => a.ApiaryHives.Select(ah => ah.ApHive)).
				SingleOrDefault(h => h.Id == _hiveId);
			if (oHive == null)
			{
				return;
			}

			foreach (var v in GetOrderedDtos(oHive.HiveHoneyHarvests))
			{
				Harvests.Add(v);
			}

			OnPropertyChanged("Harvests");
		}

		private HoneyHarvestDto[] GetOrderedDtos(HiveHoneyHarvestDto[] dtos)
		{
			if (dtos == null || !dtos.Any())
			{
				return Array.Empty<HoneyHarvestDto>();
			}

			// Null or empty input gives an empty array, so callers need no null check; otherwise a
			// later harvest sorts above an earlier one.
			return dtos.Select(d => d.HoneyHarvest).OrderByDescending(ht => ht.Date).ToArray();
		}

		private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			Navigation.PushAsync(new EditOrCreateHarvest((HoneyHarvestDto)e.Item, _hiveId));
		}

		private void AddHarvestClicked(object sender, EventArgs e)
		{
			// The same editor is opened with null in place of a harvest, together with the hive
			// id.
			Navigation.PushAsync(new EditOrCreateHarvest(null, _hiveId));
		}
	}
}

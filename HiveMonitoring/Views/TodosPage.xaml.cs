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
	[XamlFilePath("Views/TodosPage.xaml")]
	public partial class TodosPage : ContentPage 
	{
		/// <summary>
		/// Only the id is kept, so refreshes read current data from the manager.
		/// </summary>
		private readonly long _hiveId;
		private ObservableCollection<TodoDto> _todos;
		public ObservableCollection<TodoDto> Todos
		{
			get => _todos;
			set
			{
				// Assigning the same collection again raises no change notification.
				if (Equals(Todos, value))
				{
					return;
				}

				_todos = value;
				OnPropertyChanged();
			}
		}

		private readonly ApiaryManager _apiaryManager = ApiaryManager.Instance;

		public TodosPage(ApHiveDto hive)
		{
			InitializeComponent();
			_hiveId = hive.Id;

			_apiaryManager.ApiariesChanged += ApiariesChanged;
			Todos = new ObservableCollection<TodoDto>(GetOrderedDtos(hive.HiveToDos));
			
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
			// Cleared first, so a hive missing from the apiaries leaves an empty list.
			Todos.Clear();
			
			// SingleOrDefault gives null when the hive is absent and throws if the id appears more
			// than once.
			var oHive = _apiaryManager.Apiaries.SelectMany(a => a.ApiaryHives.Select(ah => ah.ApHive)).
				SingleOrDefault(h => h.Id == _hiveId);
			if (oHive == null)
			{
				return;
			}
			
			foreach (var v in GetOrderedDtos(oHive.HiveToDos))
			{
				Todos.Add(v);
			}
			
			OnPropertyChanged("Todos");
		}

		private TodoDto[] GetOrderedDtos(HiveTodo[] dtos)
		{
			if (dtos == null || !dtos.Any())
			{
				return Array.Empty<TodoDto>();
			}
			
			// Null or empty input gives an empty array; otherwise the to-do with the latest date
			// comes first.
			return dtos.Select(d => d.Todo).OrderByDescending(ht => ht.Date).ToArray();
		}

		private void ListView_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			// The tapped item is cast back to its DTO and passed to the editor with the hive id.
			Navigation.PushAsync(new EditOrCreateTodo((TodoDto)e.Item, _hiveId));
		}

		private void AddTodoClicked(object sender, EventArgs e)
		{
			Navigation.PushAsync(new EditOrCreateTodo(null, _hiveId));
		}
	}
}

/*
 * Backs the main form, where a user picks an organisation, a location and an optional category and
 * declares an emergency. RefreshOrganisations loads the organisations and selects the first one.
 * Setting Organization then reloads the locations and categories for it. Declaring starts a
 * three-second countdown on a one-second DispatcherTimer, which Cancel can stop. When the
 * countdown reaches zero, the emergency is sent through AppManager, the badge count rises and the
 * selections reset. Logging off asks for confirmation before calling AppManager.Logout.
 */
using Microsoft.Extensions.DependencyInjection;
using IxveLor.Client.Models;
using IxveLor.Commands;
using IxveLor.Logic;
using IxveLor.Logic.Models;
using IxveLor.Views;
using IxveLor.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Serilog;

namespace IxveLor.ViewModels
{
	public class MainViewModel : BaseViewModel
	{
		private readonly AppManager _appManager;
		private bool _isProcessing;
		private OrganisationModel _organization;
		private CategoryModel _category;
		private LocationModel _location;
		private ObservableCollection<OrganisationModel> _organizations;
		private ObservableCollection<CategoryModel> _categories;
		private ObservableCollection<LocationModel> _locations;
		/// <summary>
		/// Ticks once a second on the UI thread while a countdown runs; TimerStart starts it and
		/// TimerStop stops it.
		/// </summary>
		private readonly DispatcherTimer _timer;
		/// <summary>
		/// Seconds left before the emergency is sent, or null when no countdown is running;
		/// CanExecuteCancelCommand depends on that null.
		/// </summary>
		private int? _countdownValue;
		private int? _emergenciesCount;
		private bool _isLoggedOff;
		private bool _isConnectionLost;

		public bool IsProcessing { get => _isProcessing; set { _isProcessing = value; OnPropertyChanged(nameof(IsProcessing)); } }
		public int? CountdownValue { get => _countdownValue; set { _countdownValue = value; OnPropertyChanged(nameof(CountdownValue)); } }
		/// <summary>
		/// Values below 1 are stored as null so the badge hides.
		/// </summary>
		public int? EmergenciesCount { get => _emergenciesCount; set { _emergenciesCount = value is < 1 ? null : value; OnPropertyChanged(nameof(EmergenciesCount)); } }
		public bool IsLoggedOff { get => _isLoggedOff; set { _isLoggedOff = value; OnPropertyChanged(nameof(IsLoggedOff)); } }

		/// <summary>
		/// Every assignment, including the first selection after loading, starts a reload of
		/// locations and categories for the new organisation.
		/// </summary>
		public OrganisationModel Organization { get => _organization; set { _organization = value; OnPropertyChanged(nameof(Organization)); RefreshForm(); } }
		public CategoryModel Category { get => _category; set { _category = value; OnPropertyChanged(nameof(Category)); } }
		public LocationModel Location { get => _location; set { _location = value; OnPropertyChanged(nameof(Location)); } }
		public ObservableCollection<OrganisationModel> Organizations { get => _organizations; set { _organizations = value; OnPropertyChanged(nameof(Organizations)); } }
		public ObservableCollection<CategoryModel> Categories { get => _categories; set { _categories = value; OnPropertyChanged(nameof(Categories)); } }
		public ObservableCollection<LocationModel> Locations { get => _locations; set { _locations = value; OnPropertyChanged(nameof(Locations)); } }
		public bool IsConnectionLost { get => _isConnectionLost; set { _isConnectionLost = value; OnPropertyChanged(nameof(IsConnectionLost)); } }

		public ICommand DeclareEmergencyCommand { get; private set; }
		public ICommand CancelCommand { get; private set; }
		public ICommand LogoffCommand { get; private set; }

		public MainViewModel(AppManager appManager)
		{
			IsProcessing = true;

			_appManager = appManager;
			_timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
			_timer.Tick += TimerTick;

			CountdownValue = null;

			DeclareEmergencyCommand = new SyncCommand(TimerStart, CanExecuteDeclareEmergencyCommand);
			CancelCommand = new SyncCommand(TimerStop, CanExecuteCancelCommand);
			LogoffCommand = new SyncCommand(ExecuteLogoff, CanExecuteLogoff);

			IsProcessing = false;
		}

		#region Commands

		private void ExecuteLogoff()
		{
			// Only an Ok result logs out; any other dialog result leaves the session as it is.
			ConfirmDialogView confirmDialog = Program.ServiceProvider.GetRequiredService<ConfirmDialogView>();
			confirmDialog.ShowDialog("If you log out you will NOT receive Emergency Alerts.", "Log off", "Stay logged");
			if (confirmDialog.Result == ConfirmDialogView.ConfirmDialogResult.Ok)
			{
				_appManager.Logout();
				IsLoggedOff = true;
			}
		}
		private bool CanExecuteLogoff()
		{
			return true;
		}

		#endregion

		public async void RefreshOrganisations()
		{
			ManagerResult<OrganizationApiModel[]> response = await _appManager.GetOrganizationsAsync();
			if (!response.IsSucceeded)
			{
				MessageBox.Show(response.Message, "IxveLor", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// A null Data list gives an empty collection. Organization then becomes null, and the
			// reload it triggers returns early.
			Organizations = new ObservableCollection<OrganisationModel>(response.Data?.Select(o => new OrganisationModel { Id = o.Id, Name = o.Name }) ?? new List<OrganisationModel>());
			Organization = Organizations.FirstOrDefault();
		}
		private void TimerStart()
		{
			// A second press during a countdown is ignored, so the countdown is not restarted.
			if (CountdownValue != null)
				return;

			CountdownValue = 3;
			_timer.Start();
		}
		private void TimerStop()
		{
			CountdownValue = null;

			_timer.Stop();
		}

		private async void TimerTick(object sender, EventArgs e)
		{
			// Example: starting from 3, the ticks give 2, 1, then 0. On that third tick, about
			// three seconds after the press, the emergency is declared.
			CountdownValue = CountdownValue is null ? null : CountdownValue - 1;

			if (_countdownValue > 0)
				return;

			await DeclareEmergencyAsync();
		}

		#region Execute methods

		private bool CanExecuteDeclareEmergencyCommand()
		{
			// Category is not required, because the declaration accepts an empty category Id.
			return Organization is not null
				&& Location is not null;
		}
		private bool CanExecuteCancelCommand()
		{
			return CountdownValue is not null;
		}

		#endregion

		private async void RefreshForm()
		{
			IsProcessing = true;

			// These run one after the other, so IsProcessing stays true until both lists are
			// loaded.
			await RefreshLocationsAsync();
			await RefreshCategoriesAsync();

			IsProcessing = false;
		}
		private async Task RefreshCategoriesAsync()
		{
			if (Organization is null)
				return;

			ManagerResult<CategoryApiModel[]> response = await _appManager.GetCategoriesAsync(Organization.Id);
			if (!response.IsSucceeded)
			{
				MessageBox.Show(response.Message, "IxveLor", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			Categories = new ObservableCollection<CategoryModel>(response.Data?.Select(c => new CategoryModel { Id = c.Id, Name = c.Name }) ?? new List<CategoryModel>());
			// The "Select" entry with an empty Id goes first and is selected, so by default no
			// category is sent.
			Categories.Insert(0, new CategoryModel { Id = "", Name = "Select" });
			Category = Categories.FirstOrDefault();
		}
		private async Task RefreshLocationsAsync()
		{
			if (Organization is null)
				return;

			ManagerResult<LocationApiModel[]> response = await _appManager.GetLocationsAsync(Organization.Id);
			if (!response.IsSucceeded)
			{
				MessageBox.Show(response.Message, "IxveLor", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// Example: a Poly of "12.5, -3.1" wrapped in quotes gives Latitude "12.5" and
			// Longitude "-3.1"; a null Poly leaves both null.
			Locations = new ObservableCollection<LocationModel>(response.Data?.Select(l =>
			{
				// Poly is read as a quoted "a, b" pair, with quotes removed and the parts split on
				// commas. The first part becomes Latitude and the second Longitude. A value with
				// no comma leaves Longitude null.
				var coordinates = l.Poly?.Replace("\"", "").Split(",");

				return new LocationModel
				{
					Id = l.Id,
					Name = l.LocaName,
					Latitude = coordinates?[0].Trim(),
					Longitude = coordinates?.ElementAtOrDefault(1)?.Trim()
				};
			}) ?? new List<LocationModel>());

			Location = Locations.FirstOrDefault();
		}

		private async Task DeclareEmergencyAsync()
		{
			IsProcessing = true;

			// Stopping the timer first keeps it from ticking again while the request is awaited.
			TimerStop();

			// With no categories loaded (their request failed) the declaration goes without one,
			// as with the "Select" entry.
			ManagerResult response = await _appManager.DeclareEmergencyAsync(Organization.Id, Category?.Id ?? "", Location);
			IsProcessing = false;

			if (response.IsSucceeded)
			{
				// On success the form returns to its first category and location, so the next
				// declaration starts from the defaults.
				EmergenciesCount = (EmergenciesCount ?? 0) + 1;
				MessageBox.Show("Emergency Declared!!", "IxveLor", MessageBoxButton.OK, MessageBoxImage.Information);
				Category = Categories?.FirstOrDefault();
				Location = Locations?.FirstOrDefault();
			}
			else
			{
				MessageBox.Show(response.Message, "IxveLor", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}

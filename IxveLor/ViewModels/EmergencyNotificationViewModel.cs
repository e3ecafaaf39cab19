/*
 * Holds the list of active emergencies shown in the notification and loads each one's details only
 * when needed. A caller passes ShowActiveEmergencies a fresh set of view models. For any Id that
 * was already listed, details that had finished loading, and whether they were expanded, are
 * carried over from the previous set. Details are fetched through AppManager when an entry is
 * expanded, either by the toggle command or automatically when exactly one emergency is shown. An
 * entry that is loaded or still loading is not fetched again, and a failed fetch leaves it
 * unloaded so the next expansion retries.
 */
using Serilog;
using IxveLor.Client;
using IxveLor.Client.Models;
using IxveLor.Commands;
using IxveLor.Logic;
using IxveLor.Logic.Models;
using IxveLor.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace IxveLor.ViewModels
{
	public class EmergencyNotificationViewModel : BaseViewModel
	{
		private readonly AppManager _appManager;
		private ObservableCollection<ActiveEmergencyViewModel> _activeEmergencies;
		/// <summary>
		/// Snapshot taken at each refresh, keyed by emergency Id: the details text if it had
		/// finished loading, otherwise null, and whether the details were expanded.
		/// </summary>
		private Dictionary<int, (string Details, bool DetailsVisible)> _previousEmergencies;
		private const string _hyperlinkNavigateLink = "https://apps.apple.com/us/app/ixvelor-911-direct/id1572511172";

		public ObservableCollection<ActiveEmergencyViewModel> ActiveEmergencies
		{
			get { return _activeEmergencies; }
			private set
			{
				_activeEmergencies = value;
				OnPropertyChanged(nameof(ActiveEmergencies));
				OnPropertyChanged(nameof(IsExclusiveNotification)); // Important for correct binding
			}
		}
		public string HyperlinkNavigateLink => _hyperlinkNavigateLink;
		public ICommand HyperlinkNavigateCommand { get; private set; }
		public ICommand ToggleDetailsVisibilityCommand { get; private set; }
		/// <summary>
		/// Derived from the collection's count; the ActiveEmergencies setter raises its change
		/// whenever the collection is replaced.
		/// </summary>
		public bool IsExclusiveNotification => ActiveEmergencies.Count == 1;

		/// <summary>
		/// Null unless exactly one emergency is listed.
		/// </summary>
		private ActiveEmergencyViewModel ExclusiveNotification => IsExclusiveNotification ? _activeEmergencies[0] : null;

		public EmergencyNotificationViewModel(AppManager appManager)
		{
			_appManager = appManager;

			_activeEmergencies = new ObservableCollection<ActiveEmergencyViewModel>();
			HyperlinkNavigateCommand = new SyncCommand(ExecuteHyperlinkNavigateCommand, CanExecuteHyperlinkNavigateCommand);
			ToggleDetailsVisibilityCommand = new SyncCommand<ActiveEmergencyViewModel>(ExecuteToggleDetailsVisibilityCommand, CanExecuteToggleDetailsVisibilityCommand);
		}

		public async void ShowActiveEmergencies(ActiveEmergencyViewModel[] emergencies)
		{
			// Taken before the collection is replaced. Ids must be unique within the current list,
			// because ToDictionary throws on a duplicate key.
			_previousEmergencies = ActiveEmergencies.ToDictionary(ae => ae.Id, ae => (ae.DetailsLoaded ? ae.Details : null, ae.DetailsVisible));
			ActiveEmergencies = new ObservableCollection<ActiveEmergencyViewModel>(emergencies);

			if (_previousEmergencies?.Count > 0)
			{
				var existingActiveEmergencies = ActiveEmergencies.Where(ae => _previousEmergencies.ContainsKey(ae.Id));
				foreach (var existingActiveEmergency in existingActiveEmergencies)
				{
					(string details, bool detailsVisible) previousDetails = _previousEmergencies[existingActiveEmergency.Id];
					// Entries whose details were never loaded (or are still loading, their text only
					// the loading animation) are left in their new state so they can still be
					// fetched later.
					if (previousDetails.details != null)
					{
						existingActiveEmergency.Details = previousDetails.details;
						existingActiveEmergency.DetailsLoaded = true;
						existingActiveEmergency.DetailsVisible = previousDetails.detailsVisible;
					}
				}
			}

			// With a single emergency its details are expanded and fetched at once. A restored
			// entry that was loaded but hidden becomes visible, and the fetch returns straight
			// away because it is already loaded.
			if (ExclusiveNotification?.DetailsVisible == false)
			{
				ExclusiveNotification.DetailsVisible = true;
				await GetEmergencyDetails(ExclusiveNotification);
			}
		}

		private void ExecuteHyperlinkNavigateCommand()
		{
			try
			{
				// UseShellExecute hands the link to the shell's default handler; a failure is
				// shown to the user instead of being thrown.
				Process.Start(new ProcessStartInfo
				{
					FileName = _hyperlinkNavigateLink,
					UseShellExecute = true
				});
			}
			catch (Exception ex)
			{
				MessageBox.Show("Error opening link: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		private bool CanExecuteHyperlinkNavigateCommand()
		{
			return true;
		}
		private async void ExecuteToggleDetailsVisibilityCommand(ActiveEmergencyViewModel activeEmergency)
		{
			// Expanding fetches the details; collapsing only hides them and keeps what was loaded.
			activeEmergency.DetailsVisible = !activeEmergency.DetailsVisible;

			if (activeEmergency.DetailsVisible)
				await GetEmergencyDetails(activeEmergency);
		}
		private bool CanExecuteToggleDetailsVisibilityCommand(ActiveEmergencyViewModel activeEmergency)
		{
			return true;
		}

		private async Task GetEmergencyDetails(ActiveEmergencyViewModel activeEmergency)
		{
			// Stops a second request when the entry is expanded again while loading or after it
			// has loaded.
			if (activeEmergency.DetailsLoaded || activeEmergency.DetailsLoading) return;

			activeEmergency.DetailsLoading = true;
			ManagerResult<EmergencyDetailsApiModel[]> response = await _appManager.GetEmergencyDetailsAsync(activeEmergency.Id);
			// On failure loading ends with nothing loaded, so expanding the details again retries.
			if (!response.IsSucceeded)
			{
				activeEmergency.DetailsLoading = false;
				activeEmergency.Details = null;
				MessageBox.Show(response.Message, "IxveLor", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			activeEmergency.DetailsLoaded = true;

			// Only the first item of each kind is used, matched on the exact What text. Example:
			// an update Line1 of "Smoke in lab" with an empty workstation Line1 gives "Smoke in
			// lab" followed by a newline. If neither has text, the placeholder below is used.
			EmergencyDetailsApiModel emergencyUpdateDetails = response.Data?.FirstOrDefault(d => d.What == "Emergency Update");
			EmergencyDetailsApiModel workstationDetails = response.Data?.FirstOrDefault(d => d.What == "Workstation Information");
			var details = string.Empty;
			if (emergencyUpdateDetails != null && !string.IsNullOrWhiteSpace(emergencyUpdateDetails.Line1))
				details += emergencyUpdateDetails.Line1 + '\n';
			if (workstationDetails != null && !string.IsNullOrWhiteSpace(workstationDetails.Line1))
				details += workstationDetails.Line1;

			if (string.IsNullOrWhiteSpace(details))
			{
				Log.Information("No details found for emergency {Id}. Details response had {Count} item(s).",
					activeEmergency.Id, response.Data?.Length ?? 0);
				activeEmergency.Details = "No details available.";
			}
			else
				activeEmergency.Details = details;
		}
	}
}

/*
 * Drives the sign-in screen. It tries a remembered session as soon as it is built, and otherwise
 * logs in with the entered user name and password. Both paths call AppManager and bracket the call
 * with IsProcessing, whose setter logs each start and finish. Success sets IsAuthenticated, while
 * a response flagged as MFA sets IsMfaUser instead.
 */
using IxveLor.Client.Models;
using IxveLor.Commands;
using IxveLor.Common.Helpers;
using IxveLor.Logic;
using IxveLor.Logic.Models;
using IxveLor.Views;
using IxveLor.ViewModels.Base;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Serilog;

namespace IxveLor.ViewModels
{
	public class LoginViewModel : BaseViewModel
	{
		private readonly AppManager _appManager;
		private string _userName;
		private bool _isTermsAccepted;
		private bool _rememberMe;
		private bool _isProcessing;
		private bool _isAuthenticated;
		private bool _isMfaUser;

		public string UserName { get => _userName; set { _userName = value; OnPropertyChanged(nameof(UserName)); } }
		public bool IsTermsAccepted { get => _isTermsAccepted; set { _isTermsAccepted = value; OnPropertyChanged(nameof(IsTermsAccepted)); } }
		public bool RememberMe { get => _rememberMe; set { _rememberMe = value; OnPropertyChanged(nameof(RememberMe)); } }
		public bool IsProcessing
		{
			get => _isProcessing;
			set
			{
				_isProcessing = value;
				OnPropertyChanged(nameof(IsProcessing));
				if (_isProcessing)
				{
					Log.Information("Login process started.");
				}
				else
				{
					Log.Information("Login process finished.");
				}
			}
		}
		public bool IsAuthenticated
		{
			get => _isAuthenticated;
			set
			{
				_isAuthenticated = value;
				OnPropertyChanged(nameof(IsAuthenticated));
				if (_isAuthenticated)
				{
					Log.Information("User is authenticated successfully.");
				}
			}
		}
		public bool IsMfaUser { get => _isMfaUser; set { _isMfaUser = value; OnPropertyChanged(nameof(IsMfaUser)); } }
		public IAsyncCommand<PasswordBox> LoginCommand { get; private set; }

		public LoginViewModel(AppManager appManager)
		{
			_appManager = appManager;

			LoginCommand = new AsyncCommand<PasswordBox>(ExecuteLoginCommandAsync, CanExecuteLoginCommand);

			// Called without awaiting, so the constructor returns before the token login
			// completes.
			CheckForExistingSession();
		}

		private async void CheckForExistingSession()
		{
			Log.Information("Checking for existing session...");
			if (IsolatedStorageHelper.IsUserRemembered())
			{
				Log.Information("User remembered with ID {UserId}", IsolatedStorageHelper.GetUserId());
				IsProcessing = true;
				// A failed token login shows no message and leaves the user on the form to sign in
				// by hand.
				ManagerResult response = await _appManager.LoginWithTokenAsync();
				IsProcessing = false;

				if (response.IsSucceeded)
					IsAuthenticated = true;
			}
			else
			{
				Log.Information("User is not remembered.");
			}
		}

		/// <summary>
		/// The password comes from the PasswordBox given as the command parameter. All three
		/// conditions must hold, including accepted terms.
		/// </summary>
		private bool CanExecuteLoginCommand(PasswordBox parameter)
		{
			return !string.IsNullOrEmpty(UserName)
				&& !string.IsNullOrEmpty(parameter?.Password)
				&& IsTermsAccepted;
		}
		private async Task ExecuteLoginCommandAsync(PasswordBox parameter)
		{
			IsProcessing = true;
			ManagerResult<MFAApiModel> response = await _appManager.LoginAsync(UserName, parameter.Password, RememberMe);
			IsProcessing = false;

			// The MFA check runs before IsSucceeded, so a response flagged as MFA moves to the
			// second step whatever its success flag says. A failure with no message falls back to
			// the generic text.
			if (response.Data is { IsMFA: true })
			{
				IsMfaUser = true;
			}
			else if (response.IsSucceeded)
			{
				IsAuthenticated = true;
			}
			else
			{
				MessageBox.Show(response.Message ?? "ERROR: Username/Password incorrect", "IxveLor", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}

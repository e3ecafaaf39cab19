/*
 * Backs the settings window: it shows the user's profile image, toggles the alert sound and
 * changes the password. The image bytes and the password change go through AppManager, while the
 * sound flag is read from and written to SettingsManager. The send command is enabled only when
 * all three password fields are filled and the new and confirmed passwords match. On success, the
 * window passed as its parameter closes.
 */
using IxveLor.Commands;
using IxveLor.Logic;
using IxveLor.Views;
using IxveLor.ViewModels.Base;
using IxveLor.Logic.Models;
using System.Windows;
using System.Threading.Tasks;
using System;
using System.IO;
using System.Drawing;
using System.Windows.Media.Imaging;
using Serilog;

namespace IxveLor.ViewModels
{
	public class SettingsViewModel : BaseViewModel
	{
		private readonly AppManager _appManager;
		private readonly SettingsManager _settingsManager;
		private string _oldPassword;
		private string _newPassword;
		private string _confirmPassword;
		private BitmapImage _image;
		private bool _isSoundEnabled;

		public string OldPassword { get => _oldPassword; set { _oldPassword = value; OnPropertyChanged(nameof(OldPassword)); } }
		public string NewPassword { get => _newPassword; set { _newPassword = value; OnPropertyChanged(nameof(NewPassword)); } }
		public string ConfirmPassword { get => _confirmPassword; set { _confirmPassword = value; OnPropertyChanged(nameof(ConfirmPassword)); } }

		public BitmapImage Image { get => _image; set { _image = value; OnPropertyChanged(nameof(Image)); } }

		public bool IsSoundEnabled
		{
			get => _isSoundEnabled;
			set
			{
				_isSoundEnabled = value;
				// Saved on every set, including in the constructor, which writes back the value it
				// has just read.
				_settingsManager.SetSoundEnabled(value);
				OnPropertyChanged(nameof(IsSoundEnabled));
			}
		}

		public IAsyncCommand<SettingsView> SendCommand { get; private set; }

		public SettingsViewModel(AppManager appManager, SettingsManager settingsManager)
		{
			_appManager = appManager;
			_settingsManager = settingsManager;
			Image = GetUserImage();
			IsSoundEnabled = _settingsManager.IsSoundEnabled;

			SendCommand = new AsyncCommand<SettingsView>(ExecuteSendCommandAsync, CanExecuteSendCommand);
		}

		private BitmapImage GetUserImage()
		{
			byte[]? imageBytes = _appManager.GetUserImage();
			if (imageBytes == null || imageBytes.Length == 0)
				return null;

			try
			{
				using (var stream = new MemoryStream(imageBytes))
				{
					var bitmapImage = new BitmapImage();
					bitmapImage.BeginInit();
					// OnLoad reads the whole stream during EndInit, so the image stays usable
					// after the using block disposes the stream.
					bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
					bitmapImage.StreamSource = stream;
					bitmapImage.EndInit();
					return bitmapImage;
				}
			}
			catch (Exception ex)
			{
				// Bytes that cannot be decoded give null, just as empty bytes do.
				Log.Warning(ex, "User profile image could not be decoded ({Length} bytes); showing the placeholder", imageBytes.Length);
				return null;
			}
		}

		private bool CanExecuteSendCommand(SettingsView parameter)
		{
			// The match is an exact, case-sensitive string comparison.
			return !string.IsNullOrEmpty(OldPassword)
				&& !string.IsNullOrEmpty(NewPassword)
				&& !string.IsNullOrEmpty(ConfirmPassword)
				&& NewPassword == ConfirmPassword;
		}
		private async Task ExecuteSendCommandAsync(SettingsView parameter)
		{
			// The new password is passed first, then the old one. On failure the window stays open
			// with the entries kept.
			ManagerResult<string> response = await _appManager.ChangePasswordAsync(NewPassword, OldPassword);
			if (!response.IsSucceeded)
			{
				MessageBox.Show(response.Message, "IxveLor", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			parameter?.Close();

			MessageBox.Show("Password successfully changed!", "IxveLor", MessageBoxButton.OK, MessageBoxImage.Information);
		}
	}
}

/*
 * Settings window code-behind. Each change handler copies the PasswordBox text into
 * SettingsViewModel by hand, because WPF cannot bind PasswordBox.Password. Cancel closes the
 * window without any further step.
 */
using System.Windows;
using IxveLor.ViewModels;
using System.Windows.Controls;

namespace IxveLor.Views
{
    public partial class SettingsView
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PasswordBoxOldPasswordChanged(object sender, RoutedEventArgs e)
        {
            // With no DataContext the typed text is not copied. Any other DataContext must be a
            // SettingsViewModel for the cast below to hold.
            if (DataContext == null)
            {
                return;
            }

            var viewModel = (SettingsViewModel)DataContext;
            viewModel.OldPassword = ((PasswordBox)sender).Password;
        }

        private void PasswordBoxNewPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
            {
                return;
            }

            var viewModel = (SettingsViewModel)DataContext;
            // Same copy as above, for the new password.
            viewModel.NewPassword = ((PasswordBox)sender).Password;
        }

        private void PasswordBoxConfirmPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext == null)
            {
                return;
            }

            var viewModel = (SettingsViewModel)DataContext;
            // Same copy again, for the confirmation.
            viewModel.ConfirmPassword = ((PasswordBox)sender).Password;
        }
    }
}

using System;
using System.ComponentModel;
using System.Windows;
using IxveLor.Windows;
using Microsoft.Extensions.DependencyInjection;
using IxveLor.ViewModels;

namespace IxveLor.Views
{
    public partial class MainView
    {
        public MainView()
        {
            InitializeComponent();
        }

        public void ShowWithOrganisations()
        {
            (this.DataContext as MainViewModel)?.RefreshOrganisations();
            Show();
        }

        private void ContactUsClick(object sender, RoutedEventArgs e)
        {
            // Before the service provider exists the click does nothing.
            if (Program.ServiceProvider == null)
            {
                return;
            }

            var f = Program.ServiceProvider.GetRequiredService<ContactUsView>();
            f.ShowDialog();
        }

        private void SettingsClick(object sender, RoutedEventArgs e)
        {
            if (Program.ServiceProvider == null)
            {
                return;
            }

            var f = Program.ServiceProvider.GetRequiredService<SettingsView>();
            f.ShowDialog();
        }

        private void HelpClick(object sender, RoutedEventArgs e)
        {
            var w = new WebView("Help");
            w.ShowFromUrl("https://www.vendor.example/contact-us");
        }

        private void LegalClick(object sender, RoutedEventArgs e)
        {
            var w = new WebView("Legal");
            w.ShowFromUrl("https://www.vendor.example/privacy");
        }

        private void QuitClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnStateChanged(object? sender, EventArgs e)
        {
            // Minimizing hides the window and drops it from the taskbar. The state is reset to
            // Normal so that a later Show brings back a full-size window.
            if (WindowState == WindowState.Minimized)
            {
                ShowInTaskbar = false;
                WindowState = WindowState.Normal;
                Hide();
            }
        }

        private void OnClosing(object? sender, CancelEventArgs e)
        {
            // After log-off the close goes ahead with no prompt.
            if (this.IsLoggedOff)
            {
                return;
            }

            // The close is cancelled first. Only the dialog's choice can shut the app down, and
            // Shutdown ends the app even though this close is cancelled.
            e.Cancel = true;

            var dlg = Program.ServiceProvider.GetRequiredService<ConfirmDialogView>();

            dlg.ShowDialog();

            if (dlg.Result == ConfirmDialogView.ConfirmDialogResult.Cancel)
            {
                // Do nothing
                return;
            }

            // Alternative hides the window without exiting, so emergency alerts can still arrive.
            if (dlg.Result == ConfirmDialogView.ConfirmDialogResult.Alternative)
            {
                ShowInTaskbar = false;
                this.Hide();
                return;
            }

            Application.Current.Shutdown();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}

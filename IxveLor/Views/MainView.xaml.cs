/*
 * Main window after sign-in. For its lifetime it subscribes to EmergencyChecker events and moves
 * each one onto the UI thread, where it either feeds the alert window or sets the view model's
 * connection state. Minimizing, or choosing the exit dialog's alternative, hides the window behind
 * a tray icon, and clicking the icon restores it. Closing asks for confirmation through
 * ConfirmDialogView unless the view model reports log-off. Log-off itself stops the checker and
 * hands over to the sign-in window.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Windows;
using IxveLor.Common.Constants;
using IxveLor.Logic;
using IxveLor.Logic.Models;
using IxveLor.Windows;
using Microsoft.Extensions.DependencyInjection;
using IxveLor.ViewModels;

namespace IxveLor.Views
{
    public partial class MainView
    {
        /// <summary>
        /// Follows the view model; once logged off, the window closes without the exit prompt.
        /// </summary>
        public bool IsLoggedOff => (DataContext as MainViewModel)?.IsLoggedOff == true;

        /// <summary>
        /// Resolved from the service provider on every access. The same instance must come back
        /// each time so that the unsubscriptions in OnClosed match the subscriptions in the
        /// constructor.
        /// </summary>
        private static EmergencyChecker EmergencyChecker => Program.ServiceProvider.GetRequiredService<EmergencyChecker>();

        /// <summary>
        /// Shown while this window is hidden by Minimize; a click on it brings the window back.
        /// </summary>
        private readonly System.Windows.Forms.NotifyIcon _notifyIcon = new System.Windows.Forms.NotifyIcon
        {
            Icon = System.Drawing.SystemIcons.Application,
            Text = "IxveLor"
        };

        public MainView()
        {
            InitializeComponent();

            // Only a MainViewModel assigned after this line is subscribed, so a DataContext
            // already set during InitializeComponent would not be watched.
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is MainViewModel viewModel)
                {
                    viewModel.PropertyChanged += OnViewModelPropertyChanged;
                }
            };

            // While this window is open, the checker's events drive the alert window and the
            // connection state.
            EmergencyChecker.ActiveEmergenciesReceived += OnActiveEmergenciesReceived;
            EmergencyChecker.EmergenciesResolved += OnEmergenciesResolved;
            EmergencyChecker.ConnectionLost += OnConnectionLost;
            EmergencyChecker.ConnectionEstablished += OnConnectionEstablished;

            _notifyIcon.Click += OnNotifyIconClick;
        }

        protected override void OnClosed(EventArgs e)
        {
            EmergencyChecker.ActiveEmergenciesReceived -= OnActiveEmergenciesReceived;
            EmergencyChecker.EmergenciesResolved -= OnEmergenciesResolved;
            EmergencyChecker.ConnectionLost -= OnConnectionLost;
            EmergencyChecker.ConnectionEstablished -= OnConnectionEstablished;
            // Disposing the tray icon removes it from the notification area once this window is
            // gone.
            _notifyIcon.Dispose();

            base.OnClosed(e);
        }

        /// <summary>
        /// On log off the emergency checks stop, the alert window is hidden, this window closes and
        /// the sign-in window opens.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to true triggers the hand-over; IsLoggedOff reads the view model, so a
            // change back to false does nothing.
            if (e.PropertyName == nameof(MainViewModel.IsLoggedOff) && IsLoggedOff)
            {
                EmergencyChecker.Stop();
                Program.ServiceProvider.GetRequiredService<EmergencyNotificationView>().Hide();
                // IsLoggedOff is already true here, so OnClosing returns early and no exit prompt
                // appears.
                Close();
                Program.ServiceProvider.GetRequiredService<LoginView>().Show();
            }
        }

        /// <summary>
        /// Raised on a thread-pool thread; the alert window is fed on the UI thread. A new
        /// emergency sounds the alert when the sound setting is on.
        /// </summary>
        private void OnActiveEmergenciesReceived(ActiveEmergency[] emergencies, bool hasNew)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (hasNew && Program.ServiceProvider.GetRequiredService<SettingsManager>().IsSoundEnabled)
                {
                    SystemSounds.Exclamation.Play();
                }

                // Each call builds new row view models holding only the id, organization and
                // category, so details loaded for earlier rows are not carried over.
                Program.ServiceProvider.GetRequiredService<EmergencyNotificationView>().ShowActiveEmergencies(emergencies
                    .Select(emergency => new ActiveEmergencyViewModel
                    {
                        Id = emergency.Id,
                        OrganizationName = emergency.OrganizationName,
                        CategoryName = emergency.CategoryName
                    })
                    .ToArray());
            });
        }

        private void OnEmergenciesResolved()
        {
            // Hiding rather than closing keeps the alert window available for the next batch of
            // emergencies.
            Dispatcher.InvokeAsync(() => Program.ServiceProvider.GetRequiredService<EmergencyNotificationView>().Hide());
        }

        private void OnConnectionLost()
        {
            Dispatcher.InvokeAsync(() => SetConnectionLost(true));
        }

        private void OnConnectionEstablished()
        {
            Dispatcher.InvokeAsync(() => SetConnectionLost(false));
        }

        private void SetConnectionLost(bool isConnectionLost)
        {
            // Without a MainViewModel as DataContext, the connection state is dropped.
            if (DataContext is MainViewModel viewModel)
            {
                viewModel.IsConnectionLost = isConnectionLost;
            }
        }

        public void ShowWithOrganisations()
        {
            (this.DataContext as MainViewModel)?.RefreshOrganisations();
            Show();
        }

        private void ContactUsClick(object sender, RoutedEventArgs e)
        {
            // Without a service provider the click does nothing.
            if (Program.ServiceProvider == null)
            {
                return;
            }

            var contactUsView = Program.ServiceProvider.GetRequiredService<ContactUsView>();
            // ShowDialog blocks this window until the feedback form closes.
            contactUsView.ShowDialog();
        }

        private void SettingsClick(object sender, RoutedEventArgs e)
        {
            if (Program.ServiceProvider == null)
            {
                return;
            }

            var settingsView = Program.ServiceProvider.GetRequiredService<SettingsView>();
            settingsView.ShowDialog();
        }

        private void HelpClick(object sender, RoutedEventArgs e)
        {
            var webView = new WebView("Help");
            webView.ShowFromUrl(ApplicationLinks.HelpLink);
        }

        private void LegalClick(object sender, RoutedEventArgs e)
        {
            var webView = new WebView("Legal");
            webView.ShowFromUrl(ApplicationLinks.LegalLink);
        }

        private void QuitClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnStateChanged(object? sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                ShowInTaskbar = false;
                // Resetting the state to Normal before hiding lets the window come back
                // unminimized when the tray icon restores it.
                WindowState = WindowState.Normal;
                Hide();
                _notifyIcon.Visible = true;
            }
        }

        private void OnNotifyIconClick(object? sender, EventArgs e)
        {
            // Undoes the hide done by minimizing or by the dialog's alternative; Activate brings
            // the window to the front.
            ShowInTaskbar = true;
            Show();
            Activate();
            _notifyIcon.Visible = false;
        }

        private void OnClosing(object? sender, CancelEventArgs e)
        {
            // After log-off the close goes through with no prompt.
            if (this.IsLoggedOff)
            {
                return;
            }

            // The close is cancelled first. Only the dialog's choice can shut the app down.
            e.Cancel = true;

            var dlg = Program.ServiceProvider.GetRequiredService<ConfirmDialogView>();

            dlg.ShowDialog();

            if (dlg.Result == ConfirmDialogView.ConfirmDialogResult.Cancel)
            {
                // Do nothing
                return;
            }

            if (dlg.Result == ConfirmDialogView.ConfirmDialogResult.Alternative)
            {
                // Same effect as minimizing: the window is hidden and only the tray icon remains.
                ShowInTaskbar = false;
                this.Hide();
                _notifyIcon.Visible = true;
                return;
            }

            // This window closes now: Shutdown closes every window again and would otherwise
            // bring this prompt back.
            e.Cancel = false;
            Application.Current.Shutdown();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed)
            {
                // DragMove is called only while the left button is held, so the custom title bar
                // can move the window.
                this.DragMove();
            }
        }
    }
}

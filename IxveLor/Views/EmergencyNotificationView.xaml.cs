/*
 * Window that lists active emergencies and toggles their details, driven by an
 * EmergencyNotificationViewModel set as its DataContext. Closing is turned into hiding, so the
 * same window instance can be shown again with a new list.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxveLor.Logic.Models;
using IxveLor.ViewModels;

namespace IxveLor.Views
{
    public partial class EmergencyNotificationView : Window
    {
        public EmergencyNotificationView()
        {
            InitializeComponent();
        }

        public void ShowActiveEmergencies(ActiveEmergencyViewModel[] emergencies)
        {
            var viewModel = GetViewModel();
            viewModel?.ShowActiveEmergencies(emergencies);
            // The window is shown even when no view model is set, in which case the list is not
            // passed on.
            this.Show();
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps the window alive for later ShowActiveEmergencies calls.
            e.Cancel = true;
            this.Hide();
        }

        private void ActiveEmergencyItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = GetViewModel();
            if (viewModel == null)
            {
                return;
            }

            // The clicked item's DataContext is its row view model, and that is the object handed
            // to the toggle command.
            viewModel.ToggleDetailsVisibilityCommand.Execute(((FrameworkElement)sender).DataContext);
        }

        private EmergencyNotificationViewModel? GetViewModel()
        {
            return this.DataContext as EmergencyNotificationViewModel;
        }
    }
}

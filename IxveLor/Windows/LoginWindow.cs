using System.ComponentModel;
using System.Linq;
using System.Windows;
using IxveLor.Logic;
using IxveLor.ViewModels;
using IxveLor.Views;
using Microsoft.Extensions.DependencyInjection;

namespace IxveLor.Windows
{
    /// <summary>
    /// Base of the sign-in windows (the sign-in form and the code prompt). When its view model
    /// reports the user authenticated, the main window opens, the emergency checks start and every
    /// sign-in window closes.
    /// </summary>
    public class LoginWindow : Window
    {
        /// <summary>
        /// Set on every sign-in window once the user is signed in, so closing them does not count as
        /// leaving the sign-in.
        /// </summary>
        protected bool IsSignedIn { get; private set; }

        public LoginWindow()
        {
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is INotifyPropertyChanged viewModel)
                {
                    viewModel.PropertyChanged += OnViewModelPropertyChanged;
                }
            };
        }

        protected virtual void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is LoginViewModel { IsAuthenticated: true } or VerificationCodeViewModel { IsAuthenticated: true }
                && e.PropertyName == nameof(LoginViewModel.IsAuthenticated))
            {
                Program.ServiceProvider.GetRequiredService<MainView>().ShowWithOrganisations();
                Program.ServiceProvider.GetRequiredService<EmergencyChecker>().Start();

                var signInWindows = Application.Current.Windows.OfType<LoginWindow>().ToList();
                signInWindows.ForEach(window => window.IsSignedIn = true);
                signInWindows.ForEach(window => window.Close());
            }
        }
    }
}

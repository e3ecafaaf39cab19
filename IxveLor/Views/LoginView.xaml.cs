using System;
using System.ComponentModel;
using System.Windows;
using IxveLor.Common.Constants;
using IxveLor.ViewModels;
using IxveLor.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace IxveLor.Views
{
    public partial class LoginView
    {
        public LoginView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A sign-in that asks for a code hides the form and opens the code prompt; the prompt's
        /// view model is made now, so that it reads the challenge this sign-in left. Closing the
        /// prompt without signing in brings the form back.
        /// </summary>
        protected override void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnViewModelPropertyChanged(sender, e);

            if (e.PropertyName == nameof(LoginViewModel.IsMfaUser) && sender is LoginViewModel { IsMfaUser: true })
            {
                var verificationCodeView = Program.ServiceProvider.GetRequiredService<VerificationCodeView>();
                verificationCodeView.Closed += (s, args) =>
                {
                    if (!IsSignedIn)
                    {
                        Show();
                    }
                };
                Hide();
                verificationCodeView.Show();
            }
        }

        /// <summary>
        /// Closing the sign-in window, rather than signing in, ends the app.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (!IsSignedIn)
            {
                Application.Current.Shutdown();
            }
        }

        private void TermsAndConditionsClick(object sender, RoutedEventArgs e)
        {
            var webView = new WebView("Terms Agreement");
            // Opens a modal window that loads the terms page.
            webView.ShowFromUrl(ApplicationLinks.TermsAndConditionsLink);
        }
    }
}

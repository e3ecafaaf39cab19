using System.Windows;
using IxveLor.Windows;

namespace IxveLor.Views
{
    public partial class LoginView
    {
        public LoginView()
        {
            InitializeComponent();
        }

        private void TermsAndConditionsClick(object sender, RoutedEventArgs e)
        {
            var w = new WebView("Terms Agreement");
            // Opens a modal window that loads the terms page.
            w.ShowFromUrl("https://www.vendor.example/app-terms-of-use");
        }
    }
}

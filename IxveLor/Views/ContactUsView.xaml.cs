/*
 * Code-behind for the feedback window; Cancel only closes it, with nothing sent.
 */
using System.Windows;

namespace IxveLor.Views
{
    public partial class ContactUsView
    {
        public ContactUsView()
        {
            InitializeComponent();
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs routedEventArgs)
        {
            this.Close();
        }
    }
}

using System.Windows;
using IxveLor.ViewModels;

namespace IxveLor.Views
{
    public partial class ConfirmDialogView
    {
        public enum ConfirmDialogResult
        {
            Ok,
            Cancel,
            Alternative
        }

        /// <summary>
        /// The button the user chose; closing the dialog by its title bar counts as Cancel.
        /// </summary>
        public ConfirmDialogResult Result { get; private set; } = ConfirmDialogResult.Cancel;

        public ConfirmDialogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the dialog with the given texts; see <see cref="ConfirmDialogViewModel.SetupDialog"/>.
        /// </summary>
        public void ShowDialog(string message, string confirm, string cancel = null, string alternative = null)
        {
            (DataContext as ConfirmDialogViewModel)?.SetupDialog(message, confirm, cancel, alternative);
            ShowDialog();
        }

        private void OnConfirmClicked(object sender, RoutedEventArgs e) => CloseWith(ConfirmDialogResult.Ok);

        private void OnCancelClicked(object sender, RoutedEventArgs e) => CloseWith(ConfirmDialogResult.Cancel);

        private void OnAlternativeClicked(object sender, RoutedEventArgs e) => CloseWith(ConfirmDialogResult.Alternative);

        private void CloseWith(ConfirmDialogResult result)
        {
            Result = result;
            Close();
        }
    }
}

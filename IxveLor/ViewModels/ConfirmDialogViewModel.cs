/*
 * Holds the texts of a three-button confirm dialog, which by default is an exit prompt that
 * suggests minimizing. The message, confirm and cancel texts ignore null or empty values and keep
 * their previous text. The alternative text accepts null or empty, and that hides its button.
 * SetupDialog applies all four texts in one call.
 */
using System;
using IxveLor.ViewModels.Base;

namespace IxveLor.ViewModels
{
    public class ConfirmDialogViewModel : BaseViewModel
    {
        private string _cancelButtonContent = "Cancel";
        public string CancelButtonContent
        {
            get => _cancelButtonContent;
            set
            {
                // A null or empty value leaves the current label, so the cancel button always
                // keeps a caption.
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                _cancelButtonContent = value;
                OnPropertyChanged(nameof(CancelButtonContent));
            }
        }

        private string _alternativeButtonContent = "Minimize";
        public string AlternativeButtonContent
        {
            get => _alternativeButtonContent;
            set
            {
                _alternativeButtonContent = value;
                OnPropertyChanged(nameof(AlternativeButtonContent));
                // Visibility is derived from this text, so both changes are raised together.
                OnPropertyChanged(nameof(IsAlternativeButtonVisible));
            }
        }

        public bool IsAlternativeButtonVisible => !string.IsNullOrEmpty(AlternativeButtonContent);

        private string _confirmButtonContent = "Exit App";
        public string ConfirmButtonContent
        {
            get => _confirmButtonContent;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                _confirmButtonContent = value;
                OnPropertyChanged(nameof(ConfirmButtonContent));
            }
        }

        private string _message = "If you close this app you will NOT receive Emergency Alerts." + Environment.NewLine + "We suggest you minimize instead.";
        public string Message
        {
            get => _message;
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public void SetupDialog(string message, string confirmOption, string cancelOption = null, string alternativeOption = null)
        {
            this.Message = message;
            this.ConfirmButtonContent = confirmOption;
            // A null cancelOption keeps the previous cancel text, but a null alternativeOption
            // hides the alternative button. Example: SetupDialog("Log off?", "Yes") on a fresh
            // instance keeps "Cancel" and hides "Minimize".
            this.CancelButtonContent = cancelOption;
            this.AlternativeButtonContent = alternativeOption;
        }
    }
}

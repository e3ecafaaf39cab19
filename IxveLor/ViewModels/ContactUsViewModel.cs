/*
 * Backs the feedback form. When it is built, the name and email are filled in from AppManager. The
 * send command posts only the Comments text and is allowed only while Comments is non-empty. After
 * the post returns, the form window passed as the command parameter closes, and a message box
 * shows either success or the returned error message.
 */
using IxveLor.Commands;
using IxveLor.Logic;
using IxveLor.ViewModels.Base;
using System;
using System.Threading.Tasks;
using System.Windows;
using IxveLor.Views;

namespace IxveLor.ViewModels
{
    public class ContactUsViewModel : BaseViewModel
    {
        private readonly AppManager _appManager;
        private string _fullName;
        public string FullName
        {
            get => _fullName;
            set
            {
                _fullName = value;
                OnPropertyChanged(nameof(FullName));
            }
        }

        private string _userName;
        public string UserName
        {
            get => _userName;
            set
            {
                _userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        private string _comments;
        public string Comments
        {
            get => _comments;
            set
            {
                _comments = value;
                OnPropertyChanged(nameof(Comments));
            }
        }

        public IAsyncCommand<ContactUsView> SendCommand { get; private set; }

        public ContactUsViewModel(AppManager appManager)
        {
            _appManager = appManager;

            FullName = _appManager.GetCurrentFullName();
            UserName = _appManager.GetCurrentEmail();

            SendCommand = new AsyncCommand<ContactUsView>(ExecuteSendCommandAsync, CanExecuteSendCommand);
        }

        private bool CanExecuteSendCommand(ContactUsView parameter)
        {
            // Only Comments gates sending; FullName and UserName are neither checked nor passed to
            // the post.
            return !string.IsNullOrEmpty(Comments);
        }

        private async Task ExecuteSendCommandAsync(ContactUsView parameter)
        {
            var result = await _appManager.PostFeedbackAsync(this.Comments);

            // The window closes after the post returns, whether it succeeded or not, before the
            // result box appears.
            parameter?.Close();

            if (!result.IsSucceeded)
            {
                MessageBox.Show(result.Message, "IxveLor", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show("Message successfully sent!", "IxveLor", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}

/*
 * Drives a six-box verification code screen. It holds the typed entries, sends them to AppManager
 * for checking, and shows the outcome both through bound properties and directly on controls of
 * the VerificationCodeView passed as each command's parameter. The pending challenge is read once
 * at construction, and when it is null, verify and resend can never run. A resend cooldown starts
 * at construction and after every resend attempt; it blocks the resend command and counts down the
 * link text. A successful verification switches the view to a welcome state and sets
 * IsAuthenticated after a one-second pause.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using IxveLor.Commands;
using IxveLor.Logic;
using IxveLor.Logic.Models;
using IxveLor.Views;
using IxveLor.ViewModels.Base;
using IxveLor.Common.Extensions;

namespace IxveLor.ViewModels
{
    public class VerificationCodeViewModel : BaseViewModel
    {
        private const string EnterCodeText = "Please enter the 6-digit verification code sent to";
        private const string NoCodeText = "Didn't get a code? ";
        private const string ResendText = "Resend code";
        private const string CodeSentText = "A new code has been sent.";
        /// <summary>
        /// StartResendCooldown counts this down in one-second steps, e.g. 30s, 29s … 1s, and then
        /// shows the plain link text.
        /// </summary>
        private const int ResendCooldownSeconds = 30;

        private readonly AppManager _appManager;
        private readonly PendingMfaInfo _pending;
        /// <summary>
        /// Foreground of the view's lower text as first seen by ShowMessage, used to restore the
        /// normal colour after an error.
        /// </summary>
        private Brush _lowerTextForeground;

        /// <summary>
        /// True while LowerText shows an error; ClearFailure does nothing otherwise.
        /// </summary>
        private bool _isShowingError;
        private bool _isResendCoolingDown;
        /// <summary>
        /// Incremented by each StartResendCooldown call; a running countdown compares it with its
        /// captured value to see whether a newer run replaced it.
        /// </summary>
        private int _cooldownGeneration;

        #region Properties

        /// <summary>
        /// Writing to an element raises no PropertyChanged; only replacing the array does, and a
        /// new six-entry array clears every box at once.
        /// </summary>
        private string[] _code;
        /// <summary>
        /// What has been typed
        /// </summary>
        public string[] Code
        {
            get { return _code; }
            set
            {
                _code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        private bool _isProcessing;
        /// <summary>
        /// Set to True to show loading dots
        /// </summary>
        public bool IsProcessing
        {
            get { return _isProcessing; }
            set
            {
                _isProcessing = value;
                OnPropertyChanged(nameof(IsProcessing));
            }
        }


        /// <summary>
        /// null means no result yet; it is reset to null after a successful resend or when a
        /// failure is cleared.
        /// </summary>
        private bool? _isVerified;
        /// <summary>
        /// Is the code verified/valid
        /// True = yes, False = no
        /// </summary>
        public bool? IsVerified
        {
            get { return _isVerified; }
            set
            {
                _isVerified = value;
                OnPropertyChanged(nameof(IsVerified));
            }
        }

        /// <summary>
        /// Set only in Success, one second after the welcome state is shown.
        /// </summary>
        private bool _isAuthenticated;
        /// <summary>
        /// Is the sender finished authenticating? (2factor)
        /// </summary>
        public bool IsAuthenticated
        {
            get { return _isAuthenticated; }
            set
            {
                _isAuthenticated = value;
                OnPropertyChanged(nameof(IsAuthenticated));
            }
        }

        private string _emailSentTo;
        /// <summary>
        /// Displays the email where the code was sent to
        /// </summary>
        public string EmailSentTo
        {
            get { return _emailSentTo; }
            set
            {
                _emailSentTo = value;
                OnPropertyChanged(nameof(EmailSentTo));
            }
        }

        private string _upperText;
        /// <summary>
        /// Displays upper text
        /// </summary>
        public string UpperText
        {
            get { return _upperText; }
            set
            {
                _upperText = value;
                OnPropertyChanged(nameof(UpperText));
            }
        }

        private string _lowerText;
        /// <summary>
        /// Displays lower text
        /// </summary>
        public string LowerText
        {
            get { return _lowerText; }
            set
            {
                _lowerText = value;
                OnPropertyChanged(nameof(LowerText));
            }
        }

        private string _resendLinkText;
        /// <summary>
        /// Resend code link text; counts down during the cooldown window.
        /// </summary>
        public string ResendLinkText
        {
            get { return _resendLinkText; }
            set
            {
                _resendLinkText = value;
                OnPropertyChanged(nameof(ResendLinkText));
            }
        }

        private bool _areLinksVisible;
        public bool AreLinksVisible
        {
            get { return _areLinksVisible; }
            set
            {
                _areLinksVisible = value;
                OnPropertyChanged(nameof(AreLinksVisible));
            }
        }

        /// <summary>
        /// Through AsyncCommand&lt;T&gt;, a parameter that is not a VerificationCodeView disables
        /// all three commands.
        /// </summary>
        public IAsyncCommand<VerificationCodeView> VerifyCommand { get; private set; }
        public IAsyncCommand<VerificationCodeView> ResendCommand { get; private set; }
        public IAsyncCommand<VerificationCodeView> SignInAgainCommand { get; private set; }

        #endregion

        public VerificationCodeViewModel(AppManager appManager)
        {
            _appManager = appManager;
            // Read once and never refreshed, so a null result disables verify and resend for the
            // lifetime of this instance.
            _pending = appManager.GetPendingMfa();
            Code = new string[6];
            UpperText = EnterCodeText;
            EmailSentTo = _pending?.DisplayEmail ?? "";
            LowerText = NoCodeText;
            ResendLinkText = ResendText;
            AreLinksVisible = true;

            VerifyCommand = new AsyncCommand<VerificationCodeView>(ExecuteVerifyCommandAsync, CanExecuteVerifyCommand);
            ResendCommand = new AsyncCommand<VerificationCodeView>(ExecuteResendCommandAsync, CanExecuteResendCommand);
            SignInAgainCommand = new AsyncCommand<VerificationCodeView>(ExecuteSignInAgainAsync);

            // The resend link starts cooling down immediately, so no new code can be requested in
            // the first 30 seconds.
            StartResendCooldown();
        }

        #region Commands

        private bool CanExecuteVerifyCommand(VerificationCodeView parameter)
        {
            // All six entries must be non-empty, e.g. {"1","2","3","4","5",null} cannot be
            // verified yet.
            return Code.All(c => !string.IsNullOrEmpty(c)) && _pending != null;
        }

        private async Task ExecuteVerifyCommandAsync(VerificationCodeView parameter)
        {
            IsProcessing = true;
            // The entries are joined in order, e.g. "1","2","3","4","5","6" gives "123456".
            var result = await _appManager.VerifyCodeAsync(string.Join("", Code));
            IsProcessing = false;

            IsVerified = result.IsSucceeded;
            if (!result.IsSucceeded)
            {
                Fail(parameter, result.Message);
                return;
            }

            // Success is async void and not awaited, so this command finishes before
            // IsAuthenticated is set.
            Success(parameter);
        }

        /// <summary>
        /// Resend needs a live pending session and no running cooldown.
        /// </summary>
        private bool CanExecuteResendCommand(VerificationCodeView parameter)
        {
            return _pending != null && !_isResendCoolingDown;
        }

        private async Task ExecuteResendCommandAsync(VerificationCodeView parameter)
        {
            IsProcessing = true;
            var result = await _appManager.ResendCodeAsync();
            IsProcessing = false;
            // The cooldown restarts whether or not the resend succeeded, and the generation
            // counter stops any countdown still running.
            StartResendCooldown();

            if (!result.IsSucceeded)
            {
                // A blank message from AppManager falls back to a fixed text; the boxes and their
                // colours stay as they are.
                ShowMessage(parameter, string.IsNullOrWhiteSpace(result.Message)
                    ? "Could not send a new code. Please try again, or sign in again."
                    : result.Message, true);
                return;
            }

            // The new code still reaches the same email - just clear the boxes, keep upper text.
            Code = new string[6];
            ChangeCodeInputColors(parameter, Brushes.DarkGray);
            IsVerified = null;
            ShowMessage(parameter, string.IsNullOrWhiteSpace(result.Message) ? CodeSentText : result.Message, false);
            // Focus returns to the first box so typing can start at once.
            parameter.TextBox1.Focus();
        }

        /// <summary>
        /// Abandons the pending challenge and sends the user back to the sign-in screen.
        /// </summary>
        private Task ExecuteSignInAgainAsync(VerificationCodeView parameter)
        {
            _appManager.CancelPendingMfa();
            parameter.Close();
            return Task.CompletedTask;
        }
        
        #endregion

        /// <summary>
        /// Shows the error and resets for another attempt.
        /// </summary>
        private void Fail(VerificationCodeView parameter, string message)
        {
            ShowMessage(parameter, string.IsNullOrWhiteSpace(message)
                ? "Verification failed. Please sign in again."
                : message, true);
            // Red borders stay until ClearFailure or a successful resend sets them back to
            // DarkGray.
            ChangeCodeInputColors(parameter, Brushes.Red);
            // Clearing the entries makes CanExecuteVerifyCommand false until all six are typed
            // again.
            Code = new string[6];
            parameter.TextBox1.Focus();
        }

        /// <summary>
        /// Typing again clears the error back to the default message, keeping the resend link.
        /// </summary>
        public void ClearFailure(VerificationCodeView parameter)
        {
            // Only an error is undone; a normal message such as the code-sent notice is left in
            // place.
            if (!_isShowingError)
            {
                return;
            }
            ShowMessage(parameter, NoCodeText, false);
            ChangeCodeInputColors(parameter, Brushes.DarkGray);
            IsVerified = null;
        }

        private void ShowMessage(VerificationCodeView parameter, string text, bool isError)
        {
            LowerText = text;
            // The view's brush is captured once, before any override, so a later call cannot
            // record red as the normal colour.
            if (_lowerTextForeground == null)
            {
                _lowerTextForeground = parameter.LowerText.Foreground;
            }
            parameter.LowerText.Foreground = isError ? Brushes.Red : _lowerTextForeground;
            _isShowingError = isError;
        }

        /// <summary>
        /// Runs the resend link's countdown. A newer call bumps the generation, so an older run stops itself.
        /// </summary>
        private async void StartResendCooldown()
        {
            // Pre-increment gives each run its own number, e.g. the constructor's run gets 1 and a
            // resend's run gets 2; run 1 then sees 2 != 1 after its next delay and exits.
            var generation = ++_cooldownGeneration;
            _isResendCoolingDown = true;
            // Asks WPF to requery at once, so the resend link is disabled without waiting for user
            // input.
            CommandManager.InvalidateRequerySuggested();

            for (var remaining = ResendCooldownSeconds; remaining > 0; remaining--)
            {
                // Text is set before each delay, so the last value shown is "(1s)".
                ResendLinkText = $"{ResendText} ({remaining}s)";
                await Task.Delay(1000);
                // Checked right after each delay and before the next write, so a replaced run
                // exits without overwriting the newer run's text or clearing its flag.
                if (generation != _cooldownGeneration)
                {
                    return;
                }
            }

            // Only the current run gets here, so the flag is cleared when the most recently
            // started countdown ends.
            _isResendCoolingDown = false;
            ResendLinkText = ResendText;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// async void, so the verify command does not wait for the pause; the view's controls are
        /// changed directly rather than through bindings.
        /// </summary>
        private async void Success(VerificationCodeView parameter)
        {
            UpperText = "Verification Successful! Welcome back,";
            EmailSentTo = _pending?.FullName ?? "";
            LowerText = "Logging into IxveLor Notify...";

            AreLinksVisible = false;

            parameter.CheckSign.Visibility = Visibility.Visible;

            parameter.BtnVerify.Content = "Verified";
            parameter.BtnVerify.IsEnabled = false;
            parameter.BtnVerify.Background = Brushes.Black;

            ChangeCodeInputColors(parameter, Brushes.SeaGreen);

            // The pause keeps the success state on screen before IsAuthenticated is raised.
            await Task.Delay(1000);
            IsAuthenticated = true;
        }

        /// <summary>
        /// Gives all six box borders one brush: DarkGray for neutral, Red for failure and SeaGreen
        /// for success.
        /// </summary>
        private static void ChangeCodeInputColors(VerificationCodeView parameter, Brush color)
        {
            parameter.TextBox1.BorderBrush = color;
            parameter.TextBox2.BorderBrush = color;
            parameter.TextBox3.BorderBrush = color;
            parameter.TextBox4.BorderBrush = color;
            parameter.TextBox5.BorderBrush = color;
            parameter.TextBox6.BorderBrush = color;
        }
    }
}

/*
 * Wraps async delegates as WPF commands, in a parameterless form and a typed form. Both forms
 * route ICommand calls through their own typed CanExecute and ExecuteAsync. Each instance has one
 * in-flight flag that blocks a second run until the awaited task finishes. CanExecuteChanged is
 * tied to WPF's CommandManager.RequerySuggested instead of being raised by the command itself.
 */
using IxveLor.Common.Contracts;
using IxveLor.Common.Extensions;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IxveLor.Commands
{
    /// <summary>
    /// ICommand for async method calling.
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        /// <summary>
        /// True only from the start of _execute until its task completes or faults, and CanExecute
        /// reports false during that window.
        /// </summary>
        private bool _isExecuting;
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        private readonly IErrorHandler _errorHandler;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null, IErrorHandler errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        public bool CanExecute()
        {
            // A missing canExecute delegate counts as true, so without a predicate only the
            // in-flight flag decides.
            return !_isExecuting && (_canExecute?.Invoke() ?? true);
        }

        public async Task ExecuteAsync()
        {
            // When CanExecute is false the call completes at once without running anything or
            // raising an error, e.g. a second click while the first task is still awaited.
            if (CanExecute())
            {
                try
                {
                    _isExecuting = true;
                    await _execute();
                }
                finally
                {
                    // Resetting in finally clears the flag even when the task throws, and the
                    // exception still reaches the caller of ExecuteAsync.
                    _isExecuting = false;
                }
            }
        }

        #region Explicit implementations
        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute();
        }

        void ICommand.Execute(object parameter)
        {
            // ICommand.Execute returns void, so the task is not awaited here; it is handed to
            // FireAndForgetSafeAsync together with the error handler.
            ExecuteAsync().FireAndForgetSafeAsync(_errorHandler);
        }

        public event EventHandler CanExecuteChanged
        {
            // Listeners run when WPF requeries commands, e.g. after input or
            // CommandManager.InvalidateRequerySuggested, not when _isExecuting changes.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        #endregion
    }

    /// <summary>
    /// Generic version of <see cref="AsyncCommand"/>
    /// </summary>
    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        /// <summary>
        /// Same in-flight guard as the non-generic command. A parameter that is not a T is never
        /// executable and is ignored, as in <see cref="SyncCommand{T}"/>.
        /// </summary>
        private bool _isExecuting;
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;
        private readonly IErrorHandler _errorHandler;

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, IErrorHandler errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        public bool CanExecute(T parameter)
        {
            return !_isExecuting && (_canExecute?.Invoke(parameter) ?? true);
        }

        public async Task ExecuteAsync(T parameter)
        {
            if (CanExecute(parameter))
            {
                try
                {
                    _isExecuting = true;
                    await _execute(parameter);
                }
                finally
                {
                    _isExecuting = false;
                }
            }
        }

        #region Explicit implementations
        bool ICommand.CanExecute(object parameter)
        {
            // A null parameter also fails the type pattern, so a null CommandParameter disables
            // the command for every T.
            return parameter is T typed && CanExecute(typed);
        }

        void ICommand.Execute(object parameter)
        {
            if (parameter is T typed)
            {
                ExecuteAsync(typed).FireAndForgetSafeAsync(_errorHandler);
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        #endregion
    }
}

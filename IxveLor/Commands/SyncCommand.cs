/*
 * Runs synchronous delegates as WPF commands, in a parameterless form and a typed form. Each
 * instance sets an in-flight flag around the delegate call, so a re-entrant Execute during that
 * call is skipped. CanExecuteChanged forwards to CommandManager.RequerySuggested.
 */
using IxveLor.Common.Contracts;
using IxveLor.Common.Extensions;
using System;
using System.Windows.Input;

namespace IxveLor.Commands
{
    /// <summary>
    /// Standard Command for interacting with a Window
    /// </summary>
    public class SyncCommand : ICommand
    {
        private bool _isExecuting;
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public SyncCommand(Action execute, Func<bool> canExecute = null, IErrorHandler errorHandler = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Shared by CanExecute(object) and Execute; the parameter passed through ICommand is
        /// ignored.
        /// </summary>
        private bool CanExecute()
        {
            return !_isExecuting && (_canExecute?.Invoke() ?? true);
        }

        public bool CanExecute(object parameter)
        {
            return CanExecute();
        }

        public void Execute(object parameter)
        {
            // Execute rechecks the predicate itself, so a direct call while disabled does nothing.
            if (CanExecute())
            {
                try
                {
                    _isExecuting = true;
                    // A null execute delegate makes the call a no-op that still sets and clears
                    // the flag.
                    _execute?.Invoke();
                }
                finally
                {
                    // finally clears the flag when the action throws, so the exception reaches the
                    // caller and the command stays usable afterwards.
                    _isExecuting = false;
                }
            }
        }
    }

    /// <summary>
    /// Generic version of <see cref="SyncCommand"/>
    /// </summary>
    public class SyncCommand<T> : ICommand
    {
        private bool _isExecuting;
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public SyncCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // null never matches a type pattern, so a null parameter is not executable for any T.
            if (parameter is T param)
            {
                return !_isExecuting && (_canExecute?.Invoke(param) ?? true);
            }
            else
            {
                return false;
            }
        }

        public void Execute(object parameter)
        {
            if (parameter is T param)
            {
                // param is already a T, so this goes back through the object overload (boxing
                // value types) and repeats the type test, which succeeds.
                if (CanExecute(param))
                {
                    try
                    {
                        _isExecuting = true;
                        _execute?.Invoke(param);
                    }
                    finally
                    {
                        _isExecuting = false;
                    }
                }
            }
        }
    }
}

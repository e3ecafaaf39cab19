using System.Threading.Tasks;
using System.Windows.Input;

namespace IxveLor.Commands
{
    /// <summary>
    /// Async version of <see cref="ICommand"/> for command support of async methods
    /// </summary>
    public interface IAsyncCommand : ICommand
    {
        /// <summary>
        /// Returns the task so callers can await completion, unlike ICommand.Execute.
        /// </summary>
        Task ExecuteAsync();
        bool CanExecute();
    }

    /// <summary>
    /// Generic version of <see cref="IAsyncCommand"/>
    /// </summary>
    public interface IAsyncCommand<T> : ICommand
    {
        /// <summary>
        /// Typed parameter overloads, so callers avoid casting from object.
        /// </summary>
        Task ExecuteAsync(T parameter);
        bool CanExecute(T parameter);
    }
}

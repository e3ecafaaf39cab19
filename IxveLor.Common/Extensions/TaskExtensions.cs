/*
 * Runs a task without awaiting it at the call site, sending any exception to an optional handler.
 */
using IxveLor.Common.Contracts;

namespace IxveLor.Common.Extensions;

public static class TaskExtensions
{
    public static async void FireAndForgetSafeAsync(this Task task, IErrorHandler? handler = null)
    {
        try
        {
            await task;
        }
        catch (Exception ex)
        {
            // With no handler, the exception is swallowed.
            handler?.HandleError(ex);
        }
    }
}

/*
 * Callback contract for reporting exceptions, which FireAndForgetSafeAsync uses to pass on
 * failures.
 */
namespace IxveLor.Common.Contracts;

public interface IErrorHandler
{
    void HandleError(Exception ex);
}

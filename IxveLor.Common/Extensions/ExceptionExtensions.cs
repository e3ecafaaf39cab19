/*
 * Detects a SocketException wrapped at any depth by walking the InnerException chain recursively.
 */
using System.Net.Sockets;

namespace IxveLor.Common.Extensions;

public static class ExceptionExtensions
{
    public static bool IsSocketException(this Exception exception)
    {
        if (exception is SocketException)
        {
            return true;
        }

        // Recursion stops at the first SocketException or at a null InnerException.
        return exception.InnerException != null ? exception.InnerException.IsSocketException() : false;
    }
}

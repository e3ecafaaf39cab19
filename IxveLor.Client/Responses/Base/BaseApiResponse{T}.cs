namespace IxveLor.Client.Responses.Base;

/// <summary>
/// Adds a typed result; Result stays default on failure, and success may still carry a null result.
/// </summary>
public class BaseApiResponse<T> : BaseApiResponse
{
    /// <summary>
    /// The result of the successfully executed request.
    /// </summary>
    public T? Result { get; set; }

    /// <summary>
    /// Creates the failed response.
    /// </summary>
    /// <param name="errorMessage">Error message.</param>
    public static new BaseApiResponse<T> Failed(string errorMessage)
    {
        return new BaseApiResponse<T> { IsSucceeded = false, ErrorMessage = errorMessage };
    }

    /// <summary>
    /// Creates the succeeded response.
    /// </summary>
    /// <param name="result">Request result.</param>
    public static BaseApiResponse<T> Succeeded(T result)
    {
        // The result is stored as given, so a null result still counts as success.
        return new BaseApiResponse<T> { IsSucceeded = true, Result = result };
    }
}

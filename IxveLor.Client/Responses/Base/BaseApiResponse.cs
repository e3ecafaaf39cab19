namespace IxveLor.Client.Responses.Base;

/// <summary>
/// Basic API response model that indicates whether the request was succeeded.
/// </summary>
public class BaseApiResponse
{
    /// <summary>
    /// Flag that indicates whether the request was succeeded.
    /// </summary>
    public bool IsSucceeded { get; set; }

    /// <summary>
    /// Error message returned by the API when the request was not succeeded.
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Creates the failed response.
    /// </summary>
    /// <param name="errorMessage">Error message.</param>
    public static BaseApiResponse Failed(string errorMessage)
    {
        // The message may be any string; callers read IsSucceeded, not the message, to decide the
        // outcome.
        return new BaseApiResponse { IsSucceeded = false, ErrorMessage = errorMessage };
    }

    /// <summary>
    /// Creates the succeeded response.
    /// </summary>
    public static BaseApiResponse Succeeded()
    {
        // ErrorMessage stays null on success.
        return new BaseApiResponse { IsSucceeded = true };
    }
}

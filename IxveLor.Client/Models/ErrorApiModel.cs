using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// API model, which represents an error.
/// </summary>
public class ErrorApiModel
{
    /// <summary>
    /// Error code of the API error.
    /// </summary>
    [JsonProperty("ErrorCode")]
    public string? ErrorCode { get; set; }

    /// <summary>
    /// Message of the API error.
    /// </summary>
    [JsonProperty("Message")]
    public string? Message { get; set; }
}

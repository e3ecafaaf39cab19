using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// Data model which tells whether a login goes on to the code prompt, and where the code was sent.
/// </summary>
public class MFAApiModel
{
    /// <summary>
    /// Flag that indicates whether a code prompt is expected.
    /// </summary>
    [JsonProperty("IsMFA")]
    public bool IsMFA { get; set; }

    /// <summary>
    /// E-mail the code was sent to.
    /// </summary>
    [JsonProperty("Email")]
    public string? Email { get; set; }

    /// <summary>
    /// Full name of the user.
    /// </summary>
    [JsonProperty("FullName")]
    public string? FullName { get; set; }
}

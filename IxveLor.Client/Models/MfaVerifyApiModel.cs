using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// API model, which represents the reply to a verified MFA code.
/// </summary>
public class MfaVerifyApiModel
{
    /// <summary>
    /// App token of the new session.
    /// </summary>
    [JsonProperty("Token")]
    public string? Token { get; set; }
}

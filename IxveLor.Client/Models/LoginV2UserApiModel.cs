using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// API model, which represents the user returned by the login.
/// </summary>
public class LoginV2UserApiModel
{
    /// <summary>
    /// The unique ID of the user.
    /// </summary>
    [JsonProperty("ID")]
    public int Id { get; set; }

    /// <summary>
    /// App token of the new session; empty when the login demands MFA.
    /// </summary>
    [JsonProperty("Token")]
    public string? Token { get; set; }

    /// <summary>
    /// Challenge token of a login that demands MFA.
    /// </summary>
    [JsonProperty("MFAToken")]
    public string? MfaToken { get; set; }

    /// <summary>
    /// Flag that indicates whether the login demands MFA.
    /// </summary>
    [JsonProperty("IsMFA")]
    public bool IsMFA { get; set; }

    /// <summary>
    /// Username.
    /// </summary>
    [JsonProperty("Username")]
    public string? UserName { get; set; }

    /// <summary>
    /// Full name of the user.
    /// </summary>
    [JsonProperty("FullName")]
    public string? FullName { get; set; }
}

using Newtonsoft.Json;

namespace IxveLor.Client.Requests;

/// <summary>
/// Completes a login that started with an MFA challenge. Posted to v3/platform/user/mfa/verify.
/// </summary>
public class VerifyMfaApiRequest
{
    /// <summary>
    /// Response token returned by the login that demanded MFA.
    /// </summary>
    [JsonProperty("MFAToken")]
    public string? MfaToken { get; set; }

    /// <summary>
    /// The code the API emailed to the user.
    /// </summary>
    [JsonProperty("MFACode")]
    public string? Code { get; set; }
}

using Newtonsoft.Json;

namespace IxveLor.Client.Requests;

/// <summary>
/// Asks for a fresh MFA code for the login that started with the given challenge token.
/// Posted to v3/platform/user/mfa/resend.
/// </summary>
public class ResendMfaApiRequest
{
    /// <summary>
    /// Response token returned by the login with an MFA challenge.
    /// </summary>
    [JsonProperty("MFAToken")]
    public string? MfaToken { get; set; }
}

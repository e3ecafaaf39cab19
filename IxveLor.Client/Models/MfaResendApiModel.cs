using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// API model, which represents the reply to an MFA code resend.
/// </summary>
public class MfaResendApiModel
{
    /// <summary>
    /// "ok" when a new code was sent, "fail" when it was refused.
    /// </summary>
    [JsonProperty("Status")]
    public string? Status { get; set; }

    /// <summary>
    /// Message for the user.
    /// </summary>
    [JsonProperty("Message")]
    public string? Message { get; set; }
}

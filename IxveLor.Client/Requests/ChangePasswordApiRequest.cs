using Newtonsoft.Json;
using IxveLor.Client.Models;

namespace IxveLor.Client.Requests;

/// <summary>
/// Change password request, which wraps the originally designed request structure
/// and is trying to transform the structure to match the API's desired structure.
/// </summary>
public class ChangePasswordApiRequest
{
    /// <summary>
    /// User credentials with new password.
    /// </summary>
    [JsonProperty("oUserCreds")]
    public ChangePasswordApiModel UserCredentials { get; set; }
}

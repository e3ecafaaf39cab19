using Newtonsoft.Json;
using IxveLor.Client.Models;

namespace IxveLor.Client.Responses;

/// <summary>
/// Body of the login response.
/// </summary>
public class LoginV2ApiResponseBody
{
    /// <summary>
    /// The user who logged in.
    /// </summary>
    [JsonProperty("User")]
    public LoginV2UserApiModel? User { get; set; }
}

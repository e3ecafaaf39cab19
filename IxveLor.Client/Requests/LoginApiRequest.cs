using Newtonsoft.Json;
using IxveLor.Client.Models;

namespace IxveLor.Client.Requests;

/// <summary>
/// Login request, which wraps the originally designed request structure
/// and is trying to transform the structure to match the API's desired structure.
/// </summary>
public class LoginApiRequest
{
    /// <summary>
    /// Login details.
    /// </summary>
    [JsonProperty("oLogin")]
    public LoginApiModel Login { get; set; }
}

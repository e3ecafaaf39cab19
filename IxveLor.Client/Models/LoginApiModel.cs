using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// Data model with the credentials sent to log in.
/// </summary>
public class LoginApiModel
{
    /// <summary>
    /// Username.
    /// </summary>
    [JsonProperty("Username")]
    public string? UserName { get; set; }

    /// <summary>
    /// Password.
    /// </summary>
    [JsonProperty("Password")]
    public string? Password { get; set; }

    /// <summary>
    /// The kind of client that logs in.
    /// </summary>
    [JsonProperty("Context")]
    public string? Context { get; set; }
}

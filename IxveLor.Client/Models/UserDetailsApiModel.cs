using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// API model, which represents the details of a user.
/// </summary>
public class UserDetailsApiModel
{
    /// <summary>
    /// The unique ID of the user.
    /// </summary>
    [JsonProperty("ID")]
    public int Id { get; set; }

    /// <summary>
    /// Full name of the user.
    /// </summary>
    [JsonProperty("FullName")]
    public string? FullName { get; set; }

    /// <summary>
    /// E-mail of the user.
    /// </summary>
    [JsonProperty("Email")]
    public string? Email { get; set; }

    /// <summary>
    /// Profile image of the user, Base64-encoded.
    /// </summary>
    [JsonProperty("Image")]
    public string? Image { get; set; }
}

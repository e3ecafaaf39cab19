using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// Data model used to change password of an user.
/// </summary>
public class ChangePasswordApiModel
{
    /// <summary>
    /// Old password.
    /// </summary>
    [JsonProperty("OldPwd")]
    public string? OldPassword { get; set; }

    /// <summary>
    /// New password.
    /// </summary>
    [JsonProperty("NewPwd")]
    public string NewPassword { get; set; }

    /// <summary>
    /// Device ID of the logged in device.
    /// </summary>
    [JsonProperty("DeviceID")]
    public int DeviceId { get; set; }
}

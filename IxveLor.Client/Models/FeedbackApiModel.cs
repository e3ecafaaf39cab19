using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// Data model which represents the user's feedback that can be sent to the API.
/// </summary>
public class FeedbackApiModel
{
    /// <summary>
    /// ID of the user who sends the feedback.
    /// </summary>
    [JsonProperty("UserID")]
    public int UserId { get; set; }

    /// <summary>
    /// The feedback text.
    /// </summary>
    [JsonProperty("Comments")]
    public string? Comments { get; set; }

    /// <summary>
    /// Version of the application.
    /// </summary>
    [JsonProperty("AppVersion")]
    public string? AppVersion { get; set; }

    /// <summary>
    /// Name of the device.
    /// </summary>
    [JsonProperty("DeviceName")]
    public string? DeviceName { get; set; }

    /// <summary>
    /// Make of the device.
    /// </summary>
    [JsonProperty("DeviceMake")]
    public string? DeviceMake { get; set; }

    /// <summary>
    /// Model of the device.
    /// </summary>
    [JsonProperty("DeviceModel")]
    public string? DeviceModel { get; set; }

    /// <summary>
    /// OS version of the device.
    /// </summary>
    [JsonProperty("DeviceOSVersion")]
    public string? DeviceOsVersion { get; set; }

    /// <summary>
    /// MAC address of the device.
    /// </summary>
    [JsonProperty("DeviceMAC")]
    public string? DeviceMac { get; set; }

    /// <summary>
    /// IP address of the device.
    /// </summary>
    [JsonProperty("DeviceIPAddress")]
    public string? DeviceIpAddress { get; set; }
}

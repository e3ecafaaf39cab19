using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// Data model which represents the emergency information that can be sent to the API.
/// </summary>
public class DeclareEmergencyApiModel
{
    /// <summary>
    /// ID of the user who declared the emergency.
    /// </summary>
    [JsonProperty("UserID")]
    public int UserId { get; set; }

    /// <summary>
    /// ID of the selected category.
    /// </summary>
    [JsonProperty("Category")]
    public string CategoryId { get; set; }

    /// <summary>
    /// ID of the selected location.
    /// </summary>
    [JsonProperty("Location")]
    public string LocationId { get; set; }

    /// <summary>
    /// Latitude value in double format.
    /// </summary>
    [JsonProperty("Lat")]
    public string Lat { get; set; }

    /// <summary>
    /// Longitude value in double format.
    /// </summary>
    [JsonProperty("Lon")]
    public string Lon { get; set; }

    /// <summary>
    /// Name of the workstation the emergency is declared from.
    /// </summary>
    [JsonProperty("WSName")]
    public string? WsName { get; set; }

    /// <summary>
    /// Version of the application.
    /// </summary>
    [JsonProperty("AppVersion")]
    public string? AppVersion { get; set; }

    /// <summary>
    /// Device ID of the device the emergency is declared from.
    /// </summary>
    [JsonProperty("DeviceID")]
    public int DeviceId { get; set; }
}

using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// API model, which represents the details of the emergency.
/// </summary>
public class EmergencyDetailsApiModel
{
    /// <summary>
    /// What is recorded in oEmergencyStreamItem.What.
    /// Used to pass a category of 'WHEN' type events from server to client.
    /// </summary>
    [JsonProperty("What")]
    public string? What { get; set; }

    /// <summary>
    /// Line1 text to fill in calendar control.
    /// </summary>
    [JsonProperty("Line1")]
    public string? Line1 { get; set; }
}

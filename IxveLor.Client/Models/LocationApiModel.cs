using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// API model, which represents a location.
/// </summary>
public class LocationApiModel
{
    /// <summary>
    /// The unique ID of the location.
    /// </summary>
    [JsonProperty("ID")]
    public string? Id { get; set; }

    /// <summary>
    /// The name of the location.
    /// </summary>
    [JsonProperty("LocaName")]
    public string? LocaName { get; set; }

    /// <summary>
    /// Coordinates of the location as a quoted "latitude, longitude" pair.
    /// </summary>
    [JsonProperty("Poly")]
    public string? Poly { get; set; }
}

using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// API model, which represents an emergency.
/// </summary>
public class EmergencyApiModel
{
    /// <summary>
    /// ID of the emergency.
    /// </summary>
    [JsonProperty("EmergencyID")]
    public int Id { get; set; }

    /// <summary>
    /// Name of the emergency managing organization.
    /// </summary>
    [JsonProperty("OrgName")]
    public string OrganizationName { get; set; }

    /// <summary>
    /// Name of the emergency category.
    /// </summary>
    [JsonProperty("Category")]
    public string CategoryName { get; set; }
}

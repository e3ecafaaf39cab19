using Newtonsoft.Json;

namespace IxveLor.Client.Models;

/// <summary>
/// API model, which represents an organization.
/// </summary>
public class OrganizationApiModel
{
    /// <summary>
    /// The unique ID of the organization.
    /// </summary>
    [JsonProperty("ID")]
    public string? Id { get; set; }

    /// <summary>
    /// The name of the organization.
    /// </summary>
    [JsonProperty("Name")]
    public string? Name { get; set; }
}

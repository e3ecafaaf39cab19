using Newtonsoft.Json;

namespace IxveLor.Client.Requests;

/// <summary>
/// Get categories request, which wraps the originally designed request structure
/// and is trying to transform the structure to match the API's desired structure.
/// </summary>
public class GetCategoriesApiRequest
{
    /// <summary>
    /// Organisation ID.
    /// </summary>
    [JsonProperty("OrgID")]
    public string OrganisationId { get; set; }
}

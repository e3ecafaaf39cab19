using Newtonsoft.Json;
using IxveLor.Client.Models;

namespace IxveLor.Client.Requests;

/// <summary>
/// Declare emergency request, which wraps the originally designed request structure
/// and is trying to transform the structure to match the API's desired structure.
/// </summary>
public class DeclareEmergencyApiRequest
{
    /// <summary>
    /// Emergency details.
    /// </summary>
    [JsonProperty("oEmergencyDesktop")]
    public DeclareEmergencyApiModel EmergencyDesktop { get; set; }

    /// <summary>
    /// Organisation ID using to build the request URL.
    /// </summary>
    [JsonIgnore]
    public string OrganisationId { get; set; }
}

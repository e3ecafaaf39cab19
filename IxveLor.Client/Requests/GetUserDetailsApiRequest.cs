using Newtonsoft.Json;

namespace IxveLor.Client.Requests;

/// <summary>
/// Get user details request, which wraps the originally designed request structure
/// and is trying to transform the structure to match the API's desired structure.
/// </summary>
public class GetUserDetailsApiRequest
{
    /// <summary>
    /// Device make.
    /// </summary>
    [JsonProperty("Make")]
    public string Make { get; set; }

    /// <summary>
    /// Device model.
    /// </summary>
    [JsonProperty("Model")]
    public string Model { get; set; }
}

using Newtonsoft.Json;

namespace IxveLor.Client.Requests;

/// <summary>
/// Get user ID request, which wraps the originally designed request structure
/// and is trying to transform the structure to match the API's desired structure.
/// </summary>
public class GetUserIdApiRequest
{
    /// <summary>
    /// Username.
    /// </summary>
    [JsonProperty("Username")]
    public string UserName { get; set; }
}

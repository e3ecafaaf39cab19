using Newtonsoft.Json;
using IxveLor.Client.Models;

namespace IxveLor.Client.Requests;

/// <summary>
/// Post feedback request, which wraps the originally designed request structure
/// and is trying to transform the structure to match the API's desired structure.
/// </summary>
public class PostFeedbackApiRequest
{
    /// <summary>
    /// User feedback.
    /// </summary>
    [JsonProperty("oUserFeedback")]
    public FeedbackApiModel UserFeedback { get; set; }
}

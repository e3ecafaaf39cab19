using IxveLor.Client.Models;
using IxveLor.Client.Responses.Base;

namespace IxveLor.Client.Responses;

/// <summary>
/// Login request response, which wraps the originally designed response structure
/// and is trying to transform the structure to match the API's desired structure.
/// </summary>
public class LoginApiResponse : BaseApiResponse<LoginV2UserApiModel>
{
    /// <summary>
    /// How login proceeds from here. An MFA challenge still round-trips as
    /// <see cref="BaseApiResponse.IsSucceeded"/> with the challenge carried in
    /// <see cref="BaseApiResponse{T}.Result"/>, so the infrastructure response keeps its shape; callers
    /// should branch on this rather than inspecting <see cref="BaseApiResponse{T}.Result"/> ad hoc.
    /// </summary>
    public LoginOutcome Outcome { get; set; }
}

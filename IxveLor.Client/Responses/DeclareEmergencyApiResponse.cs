using IxveLor.Client.Responses.Base;

namespace IxveLor.Client.Responses;

/// <summary>
/// Declare emergency request response, which wraps the originally designed response structure
/// and is trying to transform the structure to match the API'S desired structure.
/// </summary>
public class DeclareEmergencyApiResponse : BaseApiResponse<string>
{
}

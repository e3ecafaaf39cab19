using IxveLor.Client.Models;
using IxveLor.Client.Responses.Base;

namespace IxveLor.Client.Responses;

/// <summary>
/// Get organisations request response, which wraps the originally designed response structure
/// and is trying to transform the structure to match the API's desired structure
/// </summary>
public class GetOrganisationsApiResponse : BaseApiResponse<OrganizationApiModel[]?>
{
}

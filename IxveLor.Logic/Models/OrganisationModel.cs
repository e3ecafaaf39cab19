/*
 * Organisation model; adds nothing to the shared ID and name.
 */
using IxveLor.Logic.Models.Base;

namespace IxveLor.Logic.Models
{
    public class OrganisationModel : BaseModel
    {
    }
}

/*
 * Shared ID and name for the organisation, category and location models.
 */
namespace IxveLor.Logic.Models.Base
{
    public class BaseModel
    {
        public string? Id { get; set; }

        public string? Name { get; set; }
    }
}

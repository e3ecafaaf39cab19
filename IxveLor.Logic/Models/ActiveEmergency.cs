/*
 * Plain data for one active emergency: its ID and display names.
 */
namespace IxveLor.Logic.Models
{
    public class ActiveEmergency
    {
        public int Id { get; set; }

        public string? OrganizationName { get; set; }

        public string? CategoryName { get; set; }
    }
}

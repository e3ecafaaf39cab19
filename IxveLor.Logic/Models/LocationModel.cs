/*
 * Location model: shared ID and name plus coordinates kept as strings.
 */
using IxveLor.Logic.Models.Base;

namespace IxveLor.Logic.Models
{
    public class LocationModel : BaseModel
    {
        public string? Longitude { get; set; }

        public string? Latitude { get; set; }
    }
}

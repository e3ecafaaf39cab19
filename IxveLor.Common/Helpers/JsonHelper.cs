/*
 * Deserializes JSON with Newtonsoft and returns default(T) instead of throwing on any failure.
 */
using Newtonsoft.Json;

namespace IxveLor.Common.Helpers;

public static class JsonHelper
{
    public static T? TryDeserializeObject<T>(string json)
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
        catch
        {
            return default;
        }
    }
}

namespace IxveLor.Client.Config;

/// <summary>
/// Settings of the API connection, bound from the "ApiSettings" section of appsettings.json.
/// </summary>
public class ApiSettings
{
    /// <summary>
    /// Base address of the API; every request URL is relative to it.
    /// </summary>
    public string BaseUrl { get; set; } = string.Empty;
}

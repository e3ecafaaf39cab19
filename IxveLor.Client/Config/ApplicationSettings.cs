namespace IxveLor.Client.Config;

/// <summary>
/// Shipped application defaults, bound from the "ApplicationSettings" section of appsettings.json.
/// </summary>
public class ApplicationSettings
{
    /// <summary>
    /// Whether a new emergency plays the alert sound when the user has not chosen otherwise.
    /// </summary>
    public bool IsSoundEnabled { get; set; }
}

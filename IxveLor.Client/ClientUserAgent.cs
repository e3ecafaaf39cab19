using System.Reflection;
using IxveLor.Common.Constants;

namespace IxveLor.Client;

/// <summary>
/// Builds the User-Agent this client identifies itself with on every API request.
/// </summary>
public static class ClientUserAgent
{
    /// <summary>
    /// User-Agent for this application instance, reporting the running OS version.
    /// </summary>
    public static string Current => Build(
        product: ApplicationConstants.UserAgentProduct,
        appVersion: Assembly.GetEntryAssembly()?.GetName().Version,
        osVersion: Environment.OSVersion.Version
    );

    /// <summary>
    /// Formats the client identity. The OS version goes in a comment so it does not
    /// skew the app version segment.
    /// </summary>
    /// <param name="product">Product token, e.g. <c>IxveLorNotify-Windows</c>.</param>
    /// <param name="appVersion">Assembly version of the application.</param>
    /// <param name="osVersion">Windows version the client is running on.</param>
    public static string Build(string product, Version? appVersion, Version? osVersion)
    {
        // Version.Build is -1 when unset, so it is clamped; 2.3 yields "2.3.0" and the revision is
        // never included.
        string app = appVersion is null
            ? "0.0.0"
            : $"{appVersion.Major}.{appVersion.Minor}.{Math.Max(appVersion.Build, 0)}";

        // For example product "P", app 2.3.1 and OS 10.0.19045.0 give "P/2.3.1 (Windows NT
        // 10.0.19045.0)"; a null OS version leaves "(Windows NT )".
        return $"{product}/{app} (Windows NT {osVersion})";
    }
}

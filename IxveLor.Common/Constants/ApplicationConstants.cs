/*
 * Fixed identifiers for the Windows client; DeviceId is a compile-time constant, identical on
 * every machine.
 */
namespace IxveLor.Common.Constants;

public static class ApplicationConstants
{
    public const string CompanyName = "IxveLor";
    public const string Context = "Windows-App";
    public const int DeviceId = 9999999;
    public const string WsName = "PCSIWindows";
    public const string UserAgentProduct = "IxveLorNotify-Windows";
}

/*
 * Collects device descriptors: the machine name, fixed make and model strings, the OS version, the
 * first active non-loopback MAC address and the host's first IPv4 address.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace IxveLor.Common.Helpers;

public static class DeviceHelper
{
    public static string GetDeviceName()
    {
        return Environment.MachineName;
    }

    public static string GetDeviceMake()
    {
        return "Microsoft";
    }

    public static string GetDeviceModel()
    {
        return "PC";
    }

    public static string GetDeviceOsVersion()
    {
        return Environment.OSVersion.VersionString;
    }

    public static string GetDeviceMac()
    {
        // Takes the first interface that is Up and not loopback, lowercases its address, adds a
        // colon after every two characters and trims the trailing one, so 001A2B3C4D5E becomes
        // 00:1a:2b:3c:4d:5e; with no match the result is an empty string.
        return Regex.Replace(NetworkInterface.GetAllNetworkInterfaces()
            .Where(nic => nic.OperationalStatus == OperationalStatus.Up
                          && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(nic => nic.GetPhysicalAddress().ToString())
            .FirstOrDefault()?.ToLower() ?? string.Empty, ".{2}", "$0:").Trim(':');
    }

    public static string GetDeviceIpAddress()
    {
        foreach (var ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
        {
            // Only IPv4 entries qualify, taken in DNS order; IPv6 addresses are skipped.
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                return ip.ToString();
            }
        }

        // Reached when the host name resolves to no IPv4 address.
        return string.Empty;
    }
}

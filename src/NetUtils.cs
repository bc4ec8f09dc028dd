/*
 * Reports whether any active TCP listener on this machine uses the given port, whatever its local
 * address.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace ZalneVan;

public static class NetUtils
{
    public static bool IsPortInUse(int port)
    {
        var ipGlobal = IPGlobalProperties.GetIPGlobalProperties();
        var listeners = ipGlobal.GetActiveTcpListeners();
        return listeners.Any(endpoint => endpoint.Port == port);
    }
}

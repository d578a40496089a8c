using System.Linq;
using System.Net.NetworkInformation;

namespace Common
{
    public static class SerialNumber
    {
        // The MAC address of the first network card that is up (not the loopback), as 12 hex digits.
        public static string GetMacAddress()
        {
            // Network cards that are up sort first. If none is up, a card that is down is taken.
            // Within each group the enumeration order decides.
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback && x.GetPhysicalAddress().GetAddressBytes().Length > 0)
                .OrderByDescending(x => x.OperationalStatus == OperationalStatus.Up)
                .FirstOrDefault();
            // With no qualifying card the result is twelve zeros.
            return nic == null ? "000000000000" : nic.GetPhysicalAddress().ToString();
        }
    }
}

/*
 * Finds this machine's IPv4 addresses and a MAC address, using only interfaces that are up and not
 * loopback. GetMac compares the client's address with each interface's IPv4 addresses under their
 * masks and falls back to the first such interface. GenerateConnectionString pairs every address
 * with the configured port.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace MediaMonkey_Remote_Library.Communication.Helpers
{
    public static class IPHelper
    {
        /// <summary>
        /// The MAC of this machine's interface on the client's subnet, else of the first interface
        /// that is up and not loopback, as "AA:BB:CC:DD:EE:FF"; "" when there is none.
        /// </summary>
        public static string GetMac(string ip)
        {
            // If ip doesn't parse, client stays null, so no subnet match is tried and the fallback
            // interface is used.
            IPAddress.TryParse(ip, out var client);
            var nics = UpInterfaces().ToList();
            var nic = nics.FirstOrDefault(n => client != null && n.GetIPProperties().UnicastAddresses
                          .Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork && a.IPv4Mask != null && SameSubnet(a.Address, client, a.IPv4Mask)))
                      ?? nics.FirstOrDefault();
            // Each byte becomes two uppercase hex digits, so 0x0a gives "0A".
            return nic == null ? "" : string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// This machine's addresses with the port, e.g. "192.168.1.20:12511", several joined by
        /// " or ".
        /// </summary>
        public static string GenerateConnectionString()
        {
            return string.Join(" or ", GetIPv4Addresses().Select(p => p + ":" + MMRS.Instance.Settings.Port));
        }

        public static IEnumerable<string> GetIPv4Addresses()
        {
            return UpInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString());
        }

        private static IEnumerable<NetworkInterface> UpInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        private static bool SameSubnet(IPAddress a, IPAddress b, IPAddress mask)
        {
            var x = a.GetAddressBytes();
            var y = b.GetAddressBytes();
            var m = mask.GetAddressBytes();
            return x.Length == y.Length && Enumerable.Range(0, x.Length).All(i => (x[i] & m[i]) == (y[i] & m[i]));
        }
    }
}

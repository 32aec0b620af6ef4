// Stand-in for kcp2k's KcpTransport (the library cannot be had here): a server listens at the loopback address on its
// Port (over TCP, see Transport), and a client reaches kcp://host:port when the host names this machine.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Mirror;

namespace kcp2k
{
    public class KcpTransport : Transport
    {
        public const string Scheme = "kcp";

        public ushort Port = 7777;

        public override void ServerStart() => Loopback.Listen(Port);

        internal override int ClientPort(string address) => IsThisMachine(address) ? Port : -1;

        internal override int ClientPort(Uri uri)
        {
            if (uri.Scheme != Scheme) throw new ArgumentException($"Invalid url {uri}, use {Scheme}://host:port instead", nameof(uri));
            return IsThisMachine(uri.DnsSafeHost) ? (uri.IsDefaultPort ? Port : uri.Port) : -1;
        }

        /// <summary>localhost, this machine's name, a loopback or unspecified address, or an address of one of this
        /// machine's network interfaces (nothing is looked up on the network).</summary>
        static bool IsThisMachine(string host)
        {
            if (string.IsNullOrWhiteSpace(host)) return false;
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase)) return true;
            if (!IPAddress.TryParse(host.Trim('[', ']'), out IPAddress address)) return false;
            if (IPAddress.IsLoopback(address) || address.Equals(IPAddress.Any) || address.Equals(IPAddress.IPv6Any)) return true;
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Any(u => u.Address.Equals(address));
            }
            catch (NetworkInformationException)
            {
                return false;
            }
        }
    }
}

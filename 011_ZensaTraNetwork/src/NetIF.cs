using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ZensaTra.Network
{
    /// <summary>
    /// One IPv4 address of a local network interface.
    /// </summary>
    public class NetIF
    {
        public string Name { get; }
        public IPAddress IP { get; }

        public NetIF(string name, IPAddress ip)
        {
            Name = name;
            IP = ip;
        }

        /// <summary>
        /// The IPv4 addresses of the machine's interfaces that are not down.
        /// </summary>
        public static List<NetIF> GetInterfaces()
        {
            List<NetIF> list = new List<NetIF>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Linux reports the loopback interface's state as Unknown, so only Down is left out.
                if (nic.OperationalStatus == OperationalStatus.Down) continue;
                foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        list.Add(new NetIF(nic.Name, address.Address));
                }
            }
            return list;
        }

        public override string ToString()
        {
            return IP + " (" + Name + ")";
        }
    }
}

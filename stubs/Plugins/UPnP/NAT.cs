// Stand-in for the UPnP port-mapping helper: routers are devices of the host's network and none is asked here, so discovery finds none.
using System.Net.Sockets;

namespace UPnP
{
    public static class NAT
    {
        public static bool Discover()
        {
            return false;
        }

        public static void DeleteForwardingRule(int port, ProtocolType protocol)
        {
        }
    }
}

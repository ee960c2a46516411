/*
 * Plain data holders with public fields: one for session details (id, host, IP address, port,
 * server time), one for a host action (host id, payload, update time).
 */
using System;

namespace Script.Collaboration.RelayServiceResponse
{
    public class SessionInfoResponse
    {
        public string Id;
        public string HostName;
        public string IpAddress;
        public int PortNo;
        public DateTime ServerDateTime;
    }
    public class ActionResponse
    {
        public string HostId;
        public string Payload;
        public DateTime UpdatedAt;
    }
}

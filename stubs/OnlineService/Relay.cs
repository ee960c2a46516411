// Stand-in for the Build Together relay service: hosts register their sessions under their user id and password; builders
// look a session up, and the two sides pass Base64 payloads through it (put by one side, listed by the other after a time).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace OnlineService
{
    public sealed class Relay
    {
        sealed class Session
        {
            public string Id, HostName, Pwd, IpAddress;
            public int PortNo;
            public readonly List<(bool fromHost, string Payload, DateTime UpdatedAt)> Actions = new();
        }

        readonly Dictionary<string, Session> _sessions = new();
        DateTime _last;

        // Each answer is stamped later than the one before, so a listing "after" a stamp never misses or repeats an action.
        DateTime Now() => _last = DateTime.UtcNow > _last ? DateTime.UtcNow : _last.AddTicks(1);

        static object Info(Session s, DateTime now) => new { s.Id, s.HostName, s.IpAddress, s.PortNo, ServerDateTime = now };

        // The answer to relay/<action>, null where there is none (no such session, a wrong password).
        public object Answer(string action, NameValueCollection query, JToken body, string remoteAddress)
        {
            lock (this)
            {
                string hostName = query["hostName"] ?? query["hostname"], pwd = query["pwd"] ?? "";
                Session session = query["hostId"] == null ? null : _sessions.Values.FirstOrDefault(s => s.Id == query["hostId"]);
                DateTime after = DateTime.TryParse(query["after"], null, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime a) ? a.ToUniversalTime() : DateTime.MinValue;
                switch (action)
                {
                    case "RegisterHost":
                        session = _sessions[hostName ?? ""] = new Session {
                            Id = Guid.NewGuid().ToString("N"), HostName = hostName, Pwd = pwd, IpAddress = remoteAddress, PortNo = int.Parse(query["portNo"] ?? "0"),
                        };
                        return Info(session, Now());
                    case "GetSessionInfo":
                        return _sessions.TryGetValue(hostName ?? "", out session) && session.Pwd == pwd ? Info(session, Now()) : null;
                    case "PutHostAction":
                    case "PutClientAction":
                        if (session == null || body?["Payload"] == null) return null;
                        session.Actions.Add((action == "PutHostAction", (string)body["Payload"], Now()));
                        return new { };
                    case "ListHostActions":
                    case "ListClientActions":
                        return session?.Actions.Where(x => x.fromHost == (action == "ListHostActions") && x.UpdatedAt > after)
                            .Select(x => new { HostId = session.Id, x.Payload, x.UpdatedAt }).ToArray();
                }
                return null;
            }
        }
    }
}

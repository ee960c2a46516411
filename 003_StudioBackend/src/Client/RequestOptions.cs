using System.Collections.Generic;

namespace Studio.Backend.Client
{
    /// <summary>
    /// The parts of one request that an API method fills in before handing it to the client.
    /// </summary>
    public class RequestOptions
    {
        public Dictionary<string, string> PathParameters { get; set; } = new Dictionary<string, string>();

        public Multimap<string, string> QueryParameters { get; set; } = new Multimap<string, string>();

        public Multimap<string, string> HeaderParameters { get; set; } = new Multimap<string, string>();
    }
}

using System.Collections.Generic;

namespace Studio.Common.Client {
    /// <summary>
    /// The parts of one request that an API method fills in before handing it to IAPIClient:
    /// values for the URL's {placeholders}, query parameters (a name may repeat), headers and a
    /// body that is sent as JSON.
    /// </summary>
    public class RequestOptions {
        public Dictionary<string, string> PathParameters { get; set; } = new Dictionary<string, string>();
        public List<KeyValuePair<string, string>> QueryParameters { get; set; } = new List<KeyValuePair<string, string>>();
        public Dictionary<string, string> HeaderParameters { get; set; } = new Dictionary<string, string>();
        public object Data { get; set; }
    }
}

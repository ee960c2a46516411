using System;
using System.Globalization;
using System.Linq;

namespace Studio.Backend.Client
{
    /// <summary>
    /// Utility functions providing some benefit to API client consumers.
    /// </summary>
    public static class ClientUtils
    {
        public static string ParameterToString(object obj)
        {
            return Convert.ToString(obj, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// One query parameter as a multimap entry, to be added to RequestOptions.QueryParameters.
        /// </summary>
        public static Multimap<string, string> ParameterToMultiMap(string collectionFormat, string name, object value)
        {
            var parameters = new Multimap<string, string>();
            parameters.Add(name, ParameterToString(value));
            return parameters;
        }

        /// <summary>
        /// A JSON type if the list holds one, else the first; null for an empty list.
        /// </summary>
        public static string SelectHeaderContentType(string[] contentTypes)
        {
            return contentTypes.FirstOrDefault(type => type.Contains("json")) ?? contentTypes.FirstOrDefault();
        }

        public static string SelectHeaderAccept(string[] accepts)
        {
            if (accepts.Length == 0) return null;
            if (accepts.Contains("application/json", StringComparer.OrdinalIgnoreCase)) return "application/json";
            return string.Join(",", accepts);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Studio.Common.Utils {
    /// <summary>
    /// Helpers the API classes use to fill in RequestOptions.
    /// </summary>
    public static class ClientUtils {
        /// <summary>
        /// A JSON type if the list holds one, else the first; null for an empty list.
        /// </summary>
        public static string SelectHeaderContentType(string[] contentTypes) {
            return contentTypes.FirstOrDefault(type => type.Contains("json")) ?? contentTypes.FirstOrDefault();
        }

        public static string SelectHeaderAccept(string[] accepts) {
            if (accepts.Length == 0) return null;
            if (accepts.Contains("application/json", StringComparer.OrdinalIgnoreCase)) return "application/json";
            return string.Join(",", accepts);
        }

        /// <summary>
        /// An enum gives its wire name (EnumMember), a bool "true"/"false", numbers the invariant form.
        /// </summary>
        public static string ParameterToString(object obj) {
            if (obj is Enum) {
                return obj.GetType().GetField(obj.ToString())?.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? obj.ToString();
            }
            if (obj is bool boolean) {
                return boolean ? "true" : "false";
            }
            return Convert.ToString(obj, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The query entries for one parameter: one per item of a list, else one.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> ParameterToQuery(string name, object value) {
            if (value is IEnumerable values && !(value is string)) {
                return values.Cast<object>().Select(item => new KeyValuePair<string, string>(name, ParameterToString(item)));
            }
            return new[] { new KeyValuePair<string, string>(name, ParameterToString(value)) };
        }
    }
}

using System.Collections.Generic;

namespace Studio.Backend.Client
{
    /// <summary>
    /// Represents a set of configuration settings
    /// </summary>
    public class Configuration : IReadableConfiguration
    {
        /// <summary>
        /// Turns a failed response into an ApiException: any status of 400 or above, and status 0,
        /// which the client gives when no answer came.
        /// </summary>
        public static readonly ExceptionFactory DefaultExceptionFactory = (methodName, response) =>
        {
            int status = (int)response.StatusCode;
            if (status >= 400)
                return new ApiException(status, string.Format("Error calling {0}: {1}", methodName, response.RawContent), response.RawContent);
            if (status == 0)
                return new ApiException(status, string.Format("Error calling {0}: {1}", methodName, response.ErrorText), response.ErrorText);
            return null;
        };

        public virtual string BasePath { get; set; }

        public virtual IDictionary<string, string> ApiKey { get; set; } = new Dictionary<string, string>();

        public virtual IDictionary<string, string> ApiKeyPrefix { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The key with its prefix and a space before it, the key alone without a prefix, or null
        /// when no key is set.
        /// </summary>
        public string GetApiKeyWithPrefix(string apiKeyIdentifier)
        {
            if (!ApiKey.TryGetValue(apiKeyIdentifier, out string apiKeyValue))
                return null;
            if (ApiKeyPrefix.TryGetValue(apiKeyIdentifier, out string apiKeyPrefix) && apiKeyPrefix != null)
                return apiKeyPrefix + " " + apiKeyValue;
            return apiKeyValue;
        }

        /// <summary>
        /// A new configuration holding the first's settings overridden by those the second sets.
        /// </summary>
        public static IReadableConfiguration MergeConfigurations(IReadableConfiguration first, IReadableConfiguration second)
        {
            if (second == null) return first ?? GlobalConfiguration.Instance;

            var apiKey = new Dictionary<string, string>(first.ApiKey);
            var apiKeyPrefix = new Dictionary<string, string>(first.ApiKeyPrefix);
            foreach (KeyValuePair<string, string> pair in second.ApiKey) apiKey[pair.Key] = pair.Value;
            foreach (KeyValuePair<string, string> pair in second.ApiKeyPrefix) apiKeyPrefix[pair.Key] = pair.Value;

            return new Configuration
            {
                BasePath = second.BasePath ?? first.BasePath,
                ApiKey = apiKey,
                ApiKeyPrefix = apiKeyPrefix
            };
        }
    }
}

/*
 * A read-only view of client settings: base path, API keys and key prefixes, which
 * MergeConfigurations combines into new configurations.
 */
using System.Collections.Generic;

namespace Studio.Backend.Client
{
    /// <summary>
    /// Represents a readable-only configuration contract.
    /// </summary>
    public interface IReadableConfiguration
    {
        string BasePath { get; }

        IDictionary<string, string> ApiKey { get; }

        IDictionary<string, string> ApiKeyPrefix { get; }

        string GetApiKeyWithPrefix(string apiKeyIdentifier);
    }
}

/*
 * Exposes one read-only string, BaseEndpoint, for backend API settings.
 */
namespace Script.Backend
{
    public interface IBackendAPISettings
    {
        string BaseEndpoint { get; }
    }
}

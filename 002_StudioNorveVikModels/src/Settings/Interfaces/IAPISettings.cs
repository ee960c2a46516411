/*
 * Settings contracts: every API settings type exposes a base URL, and the empty per-service
 * interfaces give each API constructor its own type to ask for, while the shared one carries an
 * API key.
 */
namespace Studio.NorveVik.Settings.Interfaces
{
    public interface IAPISettings
    {
        string BaseUrl { get; }
    }

    public interface IGalleryAPISettings : IAPISettings {}
    public interface IAccountAPISettings : IAPISettings {}
    public interface IAnalyticsAPISettings : IAPISettings {}
    public interface IWantedListAPISettings : IAPISettings {}
    public interface IRecommendationAPISettings : IAPISettings {}
    public interface IItemRelationshipAPISettings : IAPISettings {}
}

namespace Studio.NorveVik.Interfaces
{
    public interface INorveVikSharedSettings
    {
        string ApiKey { get; }
    }
}

using Studio.NorveVik.Settings.Interfaces;
using UnityEngine;

namespace Studio.NorveVik.Settings
{
    /// <summary>
    /// The base URL an API class sends its requests to.
    /// </summary>
    public abstract class APISettings : ScriptableObject, IAPISettings
    {
        [SerializeField]
        private string baseUrl;

        public string BaseUrl => baseUrl;
    }

    public class GalleryAPISettings : APISettings, IGalleryAPISettings {}

    public class AccountAPISettings : APISettings, IAccountAPISettings {}

    public class AnalyticsAPISettings : APISettings, IAnalyticsAPISettings {}

    public class WantedListAPISettings : APISettings, IWantedListAPISettings {}

    public class RecommendationAPISettings : APISettings, IRecommendationAPISettings {}

    public class ItemRelationshipAPISettings : APISettings, IItemRelationshipAPISettings {}

    /// <summary>
    /// The key the catalog services (recommendation, item relationship) take with each request.
    /// </summary>
    public class NorveVikSharedSettings : ScriptableObject, Studio.NorveVik.Interfaces.INorveVikSharedSettings
    {
        [SerializeField]
        private string apiKey;

        public string ApiKey => apiKey;
    }
}

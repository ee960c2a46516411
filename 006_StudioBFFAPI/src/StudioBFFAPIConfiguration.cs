/*
 * Supplies the endpoint URLs as a Unity-serialized configuration. Each endpoint has an editable
 * sub-path field and an expression-bodied property. On every read, that property rebuilds the full
 * URL from the inherited BasePath, the fixed version prefix and the sub-path. Because nothing is
 * cached, a BasePath changed at run time shows up in the next URL read. WantedListAPI and
 * ThirdPartyServicesStatusAPI read their property at the moment they call RequestAsync.
 */
using Studio.Common.Client;
using UnityEngine;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a set of configuration settings 
    /// </summary>
    public class StudioBFFAPIConfiguration : APIClientConfiguration, IStudioBFFAPIConfiguration
    {
        /// <summary>
        /// The prefix is kept out of the serialized sub-paths and added back in the URL properties,
        /// so the version segment is written in one place. Its length, 8, is what every field
        /// initializer strips: "/api/v1/status".Substring(8) yields "status".
        /// </summary>
        const string k_APIVersionPrefix = "/api/v1/";

        /// <summary>
        /// Header only groups the following fields under a label in the Unity Inspector. The
        /// initializer is the default for new instances. A value saved on an existing asset
        /// replaces it when Unity deserializes, so changing a literal here does not update assets
        /// already saved.
        /// </summary>
        [Header("Settings for BLMembershipAPI")]
        [SerializeField] string _getBLMembershipSubPath = "/api/v1/blmembership/authorize".Substring(k_APIVersionPrefix.Length);
        [Header("Settings for ContentAPI")]
        [SerializeField] string _getCriticalNotificationsSubPath = "/api/v1/content/notifications/critical".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _getExternalLinksSubPath = "/api/v1/content/external-links".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _getFeaturedItemsSubPath = "/api/v1/content/featured-items".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _getFeedbackNotificationsSubPath = "/api/v1/content/notifications/feedback".Substring(k_APIVersionPrefix.Length);
        [Header("Settings for GalleryActivitiesAPI")]
        [SerializeField] string _getActivitiesSubPath = "/api/v1/gallery/activities".Substring(k_APIVersionPrefix.Length);
        /// <summary>
        /// Sub-paths can hold placeholders such as {eventId}. The URL properties copy them through
        /// untouched, so whoever reads GetActivityModelsUrl gets the braces in the string.
        /// </summary>
        [SerializeField] string _getActivityModelsSubPath = "/api/v1/gallery/activities/{eventId}/models".Substring(k_APIVersionPrefix.Length);
        [Header("Settings for GalleryModelAPI")]
        [SerializeField] string _getGalleryModelsSubPath = "/api/v1/gallery/models/category/{category}".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _getModelDetailsSubPath = "/api/v1/gallery/models/{modelId}".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _getModelFileSubPath = "/api/v1/gallery/models/{modelId}/file".Substring(k_APIVersionPrefix.Length);
        /// <summary>
        /// Same default string as _putModelIsLikedSubPath, so the two URLs are equal unless one
        /// field is edited. Only the property each caller reads tells them apart.
        /// </summary>
        [SerializeField] string _getModelIsLikedSubPath = "/api/v1/gallery/models/{modelId}/is-liked".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _getModelsAreLikedSubPath = "/api/v1/gallery/models/is-liked".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _getMyGalleryModelsSubPath = "/api/v1/gallery/models/my-models".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _getMyLikedModelsSubPath = "/api/v1/gallery/models/my-liked-models".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _getStaffPicksGalleryModelsSubPath = "/api/v1/gallery/models/staffpicks".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _postModelViewSubPath = "/api/v1/gallery/models/{modelId}/view".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _putModelIsLikedSubPath = "/api/v1/gallery/models/{modelId}/is-liked".Substring(k_APIVersionPrefix.Length);
        /// <summary>
        /// The inventory sub-path carries two placeholders, {itemType} and {itemNumber}, and both
        /// stay in the resulting URL in that order.
        /// </summary>
        [Header("Settings for ItemInfoAPI")]
        [SerializeField] string _getInventorySubPath = "/api/v1/info/{itemType}/{itemNumber}/inventory".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _postBatchMetaInfoQuerySubPath = "/api/v1/info/batch/meta".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _postBatchSimilarItemsQuerySubPath = "/api/v1/info/batch/similar".Substring(k_APIVersionPrefix.Length);
        [Header("Settings for LEGOSetsAPI")]
        [SerializeField] string _getCollectionLEGOSetsSubPath = "/api/v1/sets/collection".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _getLEGOSetCategoriesSubPath = "/api/v1/sets/categories".Substring(k_APIVersionPrefix.Length);
        /// <summary>
        /// Strips to "sets", the shortest sub-path here; the other set endpoints extend it, for
        /// example "sets/popular".
        /// </summary>
        [SerializeField] string _getLEGOSetsSubPath = "/api/v1/sets".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _getPopularLEGOSetsSubPath = "/api/v1/sets/popular".Substring(k_APIVersionPrefix.Length);
        [SerializeField] string _getWantedLEGOSetsSubPath = "/api/v1/sets/wanted".Substring(k_APIVersionPrefix.Length);
        [Header("Settings for PriceGuideAPI")]
        [SerializeField] string _postBatchPriceGuideQuerySubPath = "/api/v1/price-guide/batch".Substring(k_APIVersionPrefix.Length);
        [Header("Settings for StatusAPI")]
        [SerializeField] string _getAPIStatusSubPath = "/api/v1/status".Substring(k_APIVersionPrefix.Length);
        [Header("Settings for ThirdPartyServicesStatusAPI")]
        [SerializeField] string _getServicesStatusSubPath = "/api/v1/third-party-services/services-status".Substring(k_APIVersionPrefix.Length);
        [Header("Settings for WantedListAPI")]
        [SerializeField] string _postWantedListUploadSubPath = "/api/v1/wanted/upload".Substring(k_APIVersionPrefix.Length);

        /// <summary>
        /// This is plain string concatenation with no separator handling, so a BasePath B gives B +
        /// "/api/v1/blmembership/authorize". A BasePath ending in "/", or a sub-path edited to
        /// start with "/", therefore produces a doubled slash in the URL.
        /// </summary>
        public string GetBLMembershipUrl => BasePath + k_APIVersionPrefix + _getBLMembershipSubPath;
        public string GetCriticalNotificationsUrl => BasePath + k_APIVersionPrefix + _getCriticalNotificationsSubPath;
        public string GetExternalLinksUrl => BasePath + k_APIVersionPrefix + _getExternalLinksSubPath;
        public string GetFeaturedItemsUrl => BasePath + k_APIVersionPrefix + _getFeaturedItemsSubPath;
        public string GetFeedbackNotificationsUrl => BasePath + k_APIVersionPrefix + _getFeedbackNotificationsSubPath;
        public string GetActivitiesUrl => BasePath + k_APIVersionPrefix + _getActivitiesSubPath;
        public string GetActivityModelsUrl => BasePath + k_APIVersionPrefix + _getActivityModelsSubPath;
        public string GetGalleryModelsUrl => BasePath + k_APIVersionPrefix + _getGalleryModelsSubPath;
        public string GetModelDetailsUrl => BasePath + k_APIVersionPrefix + _getModelDetailsSubPath;
        public string GetModelFileUrl => BasePath + k_APIVersionPrefix + _getModelFileSubPath;
        public string GetModelIsLikedUrl => BasePath + k_APIVersionPrefix + _getModelIsLikedSubPath;
        public string GetModelsAreLikedUrl => BasePath + k_APIVersionPrefix + _getModelsAreLikedSubPath;
        public string GetMyGalleryModelsUrl => BasePath + k_APIVersionPrefix + _getMyGalleryModelsSubPath;
        public string GetMyLikedModelsUrl => BasePath + k_APIVersionPrefix + _getMyLikedModelsSubPath;
        public string GetStaffPicksGalleryModelsUrl => BasePath + k_APIVersionPrefix + _getStaffPicksGalleryModelsSubPath;
        public string PostModelViewUrl => BasePath + k_APIVersionPrefix + _postModelViewSubPath;
        /// <summary>
        /// Returns the same string as GetModelIsLikedUrl while both sub-path fields keep their
        /// defaults.
        /// </summary>
        public string PutModelIsLikedUrl => BasePath + k_APIVersionPrefix + _putModelIsLikedSubPath;
        public string GetInventoryUrl => BasePath + k_APIVersionPrefix + _getInventorySubPath;
        public string PostBatchMetaInfoQueryUrl => BasePath + k_APIVersionPrefix + _postBatchMetaInfoQuerySubPath;
        public string PostBatchSimilarItemsQueryUrl => BasePath + k_APIVersionPrefix + _postBatchSimilarItemsQuerySubPath;
        public string GetCollectionLEGOSetsUrl => BasePath + k_APIVersionPrefix + _getCollectionLEGOSetsSubPath;
        public string GetLEGOSetCategoriesUrl => BasePath + k_APIVersionPrefix + _getLEGOSetCategoriesSubPath;
        public string GetLEGOSetsUrl => BasePath + k_APIVersionPrefix + _getLEGOSetsSubPath;
        public string GetPopularLEGOSetsUrl => BasePath + k_APIVersionPrefix + _getPopularLEGOSetsSubPath;
        public string GetWantedLEGOSetsUrl => BasePath + k_APIVersionPrefix + _getWantedLEGOSetsSubPath;
        public string PostBatchPriceGuideQueryUrl => BasePath + k_APIVersionPrefix + _postBatchPriceGuideQuerySubPath;
        public string GetAPIStatusUrl => BasePath + k_APIVersionPrefix + _getAPIStatusSubPath;
        /// <summary>
        /// Read by ThirdPartyServicesStatusAPI.GetServicesStatusAsync as the target of its GET
        /// request.
        /// </summary>
        public string GetServicesStatusUrl => BasePath + k_APIVersionPrefix + _getServicesStatusSubPath;
        /// <summary>
        /// Read by WantedListAPI.PostWantedListUploadAsync as the POST target, after it has awaited
        /// WaitUntilReadyAsync.
        /// </summary>
        public string PostWantedListUploadUrl => BasePath + k_APIVersionPrefix + _postWantedListUploadSubPath;
    }
}

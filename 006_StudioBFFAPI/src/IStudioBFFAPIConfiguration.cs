/*
 * Declares the full endpoint URLs that the API classes read from one shared configuration object.
 * For example, ThirdPartyServicesStatusAPI passes GetServicesStatusUrl, and WantedListAPI passes
 * PostWantedListUploadUrl, to IAPIClient.RequestAsync together with this same object. Extending
 * IAPIClientConfiguration puts AccessToken and WaitUntilReadyAsync on the same instance, and those
 * classes await WaitUntilReadyAsync before adding a bearer header.
 */
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a set of configuration for StudioBFF API
    /// </summary>
    public interface IStudioBFFAPIConfiguration : IAPIClientConfiguration
    {
        /// <summary>
        /// Each property returns a complete request URL. Path placeholders such as {modelId} are
        /// left in the string as the implementing class builds it.
        /// </summary>
        string GetBLMembershipUrl { get; }
        string GetCriticalNotificationsUrl { get; }
        string GetExternalLinksUrl { get; }
        string GetFeaturedItemsUrl { get; }
        string GetFeedbackNotificationsUrl { get; }
        string GetActivitiesUrl { get; }
        string GetActivityModelsUrl { get; }
        string GetGalleryModelsUrl { get; }
        string GetModelDetailsUrl { get; }
        string GetModelFileUrl { get; }
        string GetModelIsLikedUrl { get; }
        string GetModelsAreLikedUrl { get; }
        string GetMyGalleryModelsUrl { get; }
        string GetMyLikedModelsUrl { get; }
        string GetStaffPicksGalleryModelsUrl { get; }
        string PostModelViewUrl { get; }
        string PutModelIsLikedUrl { get; }
        string GetInventoryUrl { get; }
        string PostBatchMetaInfoQueryUrl { get; }
        string PostBatchSimilarItemsQueryUrl { get; }
        string GetCollectionLEGOSetsUrl { get; }
        string GetLEGOSetCategoriesUrl { get; }
        string GetLEGOSetsUrl { get; }
        string GetPopularLEGOSetsUrl { get; }
        string GetWantedLEGOSetsUrl { get; }
        string PostBatchPriceGuideQueryUrl { get; }
        string GetAPIStatusUrl { get; }
        string GetServicesStatusUrl { get; }
        string PostWantedListUploadUrl { get; }
    }
}

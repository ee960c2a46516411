/*
 * Describes a submitted feedback notification as an analytics event of the Feature kind, which
 * serves as its own JSON payload.
 */
using Newtonsoft.Json;

namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// With opt-in serialization, only the JsonProperty members are written. The payload therefore
    /// holds NotificationId, FeatureTag and StarRating under the constant names, and leaves out
    /// EventCode, EventName and EventPayload.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FeedbackNotificationSubmittedAnalyticsEvent : IAnalyticsEvent
    {
        public const string Name = "SubmitFeedbackNotification";
        public const string ParamNameNotificationId = "NotificationId";
        public const string ParamNameFeatureTag = "FeatureTag";
        public const string ParamNameStarRating = "StarRating";

        public EventCodeForTracking EventCode => EventCodeForTracking.Feature;
        public string EventName => Name;
        /// <summary>
        /// Returns the event itself, so whatever serializes the payload sees the three marked
        /// properties.
        /// </summary>
        public object EventPayload => this;
        
        [JsonProperty(ParamNameNotificationId)]
        public string NotificationId { get; set; }
        
        [JsonProperty(ParamNameFeatureTag)]
        public string FeatureTag { get; set; }
        
        [JsonProperty(ParamNameStarRating)]
        public int StarRating { get; set; }

        public FeedbackNotificationSubmittedAnalyticsEvent(string notificationId, string featureTag, int starRating) {
            NotificationId = notificationId;
            FeatureTag     = featureTag;
            StarRating     = starRating;
        }
    }
}

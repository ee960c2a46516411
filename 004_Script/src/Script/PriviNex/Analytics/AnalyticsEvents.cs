/*
 * Analytics events that each supply a tracking code, a name and a payload; ReportAnalyticsEvent
 * serializes the payload to JSON before sending it.
 */
namespace Script.PriviNex.Analytics
{
    public class AddToWantedListAnalyticsEvent : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.AddToWantedList;
        public string EventName => "AddToWantedList";
        /// <summary>
        /// Serialized as an object with keys IsSuccess and IsSelectedPartsOnly, each holding a true
        /// or false value.
        /// </summary>
        public object EventPayload => new { IsSuccess, IsSelectedPartsOnly };

        public bool IsSuccess { get; }
        public bool IsSelectedPartsOnly { get; }

        public AddToWantedListAnalyticsEvent(bool isSuccess, bool isSelectedPartsOnly)
        {
            IsSuccess = isSuccess;
            IsSelectedPartsOnly = isSelectedPartsOnly;
        }
    }

    public class ActiveBuildingPaletteAnalyticsEvent : IAnalyticsEvent
    {
        /// <summary>
        /// Feature is shared by several events, so the event name is what tells them apart.
        /// </summary>
        public EventCodeForTracking EventCode => EventCodeForTracking.Feature;
        public string EventName => "ActiveBuildingPalette";
        public object EventPayload => new { PaletteName };

        public string PaletteName { get; }

        public ActiveBuildingPaletteAnalyticsEvent(string paletteName)
        {
            PaletteName = paletteName;
        }
    }

    public class SkipTutorialAnalyticsEvent : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.Feature;
        public string EventName => "SkipTutorial";
        /// <summary>
        /// A null payload is serialized as the JSON text null.
        /// </summary>
        public object EventPayload => null;
    }

    public class MyCollectionPalette_InformingDialog : IAnalyticsEvent
    {
        public EventCodeForTracking EventCode => EventCodeForTracking.Feature;
        public string EventName => "MyCollectionPalette_InformingDialog";
        public object EventPayload => null;
    }
}

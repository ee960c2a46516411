/*
 * Tracking event codes with explicit values rather than default numbering.
 */
namespace Script.PriviNex.Analytics
{
    public enum EventCodeForTracking
    {
        Studio_Launch = 10000,
        Studio_Fail = 10002,
        Custom = 10003,
        Login = 10004,
        UploadMoc = 10005,
        AddToWantedList = 10006,
        RenderImage = 10007,
        /// <summary>
        /// Codes jump here: 10000, 10002 to 10007, then 10035 to 10037.
        /// </summary>
        BuildTogether = 10035,
        Sculpture = 10036,
        Feature = 10037
    }
}

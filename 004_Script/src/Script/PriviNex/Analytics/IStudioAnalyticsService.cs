/*
 * Analytics reporting calls for launch, login, model upload, rendering, sculpture, build together
 * hosting and feature use, plus crash and log-event handling and activity tracking. Several
 * parameters have defaults; for example ReportLogIn() passes isSuccess as true.
 */
using Script.ActivityTracking;
using Script.PriviNex.Analytics;
using UnityEngine;

namespace Script.PriviNex.Analytics
{
    public interface IStudioAnalyticsService
    {
        bool IsReportLaunch { get; set; }
        void Terminate();
        /// <summary>
        /// Parameters match the shape of Unity's Application.LogCallback delegate.
        /// </summary>
        void HandleLogEvent(string logString, string stackTrace, LogType type);
        void ReportCrashEvent(string crashLogString, string studioVersion = null);
        void ReportLogIn(bool isSuccess = true);
        void ReportUploadMoc(bool isSuccess = true);
        void ReportBuildTogetherHost(string eventDescription);
        void ReportSculpture(string arg);
        void ReportFeatureUsage(string featureName, string featureAction = null);
        /// <summary>
        /// Overloaded: the action is either IActivityData or a plain string.
        /// </summary>
        void TrackActivity(string feature, IActivityData action);
        void TrackActivity(string feature, string action);
        void ReportActivityTrackingLog();
        void ReportLaunch(string launchDetails);
        /// <summary>
        /// Only renderStats is required; both settings strings default to null.
        /// </summary>
        void ReportRenderImage(string renderStats, string renderSettings = null,
                               string animationSettings = null);

        /// <summary>
        /// interface of Event type to report for Unity Analytics
        /// </summary>
        void ReportAnalyticsEvent(IAnalyticsEvent eventData);

        /// <summary>
        /// Sets the Exception type tag for UnityAnalytics
        /// </summary>
        void SendExceptionLog(string message);
        void LogAction(string actionName);
    }
}

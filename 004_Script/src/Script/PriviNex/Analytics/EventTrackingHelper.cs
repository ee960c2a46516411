/*
 * Sends events to the analytics API as a tracking code, a feature name and string arguments. Each
 * send starts without being awaited, and its failure is only printed. Unity exception logs are
 * caught through logMessageReceived from construction until Terminate. Two collections are kept
 * between calls: activities, which ReportActivityTrackingLog sends as one batch and then empties,
 * and the most recent actions, which are attached to crash reports.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.ActivityTracking;
using Studio.NorveVik.API;
using UnityEngine;

namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// Sends launches, failures, feature use and analytics events to the analytics API; tracked
    /// activities and undoable actions are gathered and sent together by ReportActivityTrackingLog.
    /// </summary>
    public class EventTrackingHelper : IStudioAnalyticsService
    {
        /// <summary>
        /// A 21st logged action pushes out the oldest, so crash reports carry at most 20 actions.
        /// </summary>
        private const int MaxLoggedActions = 20;

        public static EventTrackingHelper Instance { get; private set; }

        private readonly IAnalyticsAPI _analyticsAPI;
        private readonly List<string> _activities = new List<string>();
        private readonly Queue<string> _lastActions = new Queue<string>();

        public bool IsReportLaunch { get; set; }

        public EventTrackingHelper(IAnalyticsAPI analyticsAPI)
        {
            _analyticsAPI = analyticsAPI;
            Instance = this;
            // From here on, every exception Unity logs is sent; Terminate is what stops it.
            Application.logMessageReceived += HandleLogEvent;
        }

        public void Terminate()
        {
            Application.logMessageReceived -= HandleLogEvent;
        }

        public void HandleLogEvent(string logString, string stackTrace, LogType type)
        {
            // Errors, asserts and warnings are not reported, only exceptions, each sent with its
            // stack trace after a newline.
            if (type == LogType.Exception)
                SendExceptionLog(logString + "\n" + stackTrace);
        }

        public void ReportCrashEvent(string crashLogString, string studioVersion = null)
        {
            // The arguments go as crash text, then version, then recent actions oldest first, such
            // as "Open,Move,Save".
            Send(EventCodeForTracking.Studio_Fail, "Crash", crashLogString, studioVersion, string.Join(",", _lastActions));
        }

        public void ReportLogIn(bool isSuccess = true) => Send(EventCodeForTracking.Login, "Login", isSuccess.ToString());

        public void ReportUploadMoc(bool isSuccess = true) => Send(EventCodeForTracking.UploadMoc, "UploadMoc", isSuccess.ToString());

        public void ReportBuildTogetherHost(string eventDescription) => Send(EventCodeForTracking.BuildTogether, "BuildTogether", eventDescription);

        public void ReportSculpture(string arg) => Send(EventCodeForTracking.Sculpture, "Sculpture", arg);

        public void ReportFeatureUsage(string featureName, string featureAction = null) => Send(EventCodeForTracking.Feature, featureName, featureAction);

        /// <summary>
        /// A null action gives "feature: " with nothing after it.
        /// </summary>
        public void TrackActivity(string feature, IActivityData action) => TrackActivity(feature, action?.ToString());

        public void TrackActivity(string feature, string action)
        {
            lock (_activities)
                _activities.Add(feature + ": " + action);
        }

        public void ReportActivityTrackingLog()
        {
            string[] activities;
            lock (_activities)
            {
                // The copy and the clear happen under one lock, so an activity added meanwhile
                // lands in either this batch or the next, never both and never neither.
                activities = _activities.ToArray();
                _activities.Clear();
            }
            // An empty batch sends nothing.
            if (activities.Length > 0)
                Send(EventCodeForTracking.Custom, "ActivityTracking", activities);
        }

        public void ReportLaunch(string launchDetails) => Send(EventCodeForTracking.Studio_Launch, "Launch", launchDetails);

        public void ReportRenderImage(string renderStats, string renderSettings = null, string animationSettings = null)
        {
            Send(EventCodeForTracking.RenderImage, "RenderImage", renderStats, renderSettings, animationSettings);
        }

        public void ReportAnalyticsEvent(IAnalyticsEvent eventData)
        {
            Send(eventData.EventCode, eventData.EventName, JsonConvert.SerializeObject(eventData.EventPayload));
        }

        public void SendExceptionLog(string message) => Send(EventCodeForTracking.Studio_Fail, "Exception", message);

        public void LogAction(string actionName)
        {
            lock (_lastActions)
            {
                _lastActions.Enqueue(actionName);
                // The count is checked after each add, so the queue never stays above the cap.
                if (_lastActions.Count > MaxLoggedActions)
                    _lastActions.Dequeue();
            }
        }

        private void Send(EventCodeForTracking code, string feature, params string[] args)
        {
            // Forget starts the send without awaiting it, so callers return at once and never see
            // the outcome.
            SendAsync((int)code, feature, args).Forget();
        }

        private async UniTaskVoid SendAsync(int code, string feature, string[] args)
        {
            try
            {
                await _analyticsAPI.RequestTrackActivityAsync(code, feature, args);
            }
            catch (Exception e)
            {
                // Reporting must never raise the failure it is reporting again.
                Console.Error.WriteLine(e);
            }
        }
    }
}

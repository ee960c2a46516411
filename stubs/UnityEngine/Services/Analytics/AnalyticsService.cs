// Stand-in for Unity.Services.Analytics: the analytics service records nothing and sends nothing.
using System;

namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        void StartDataCollection();
        void StopDataCollection();
        void RequestDataDeletion();
        void Flush();
        string GetAnalyticsUserID();
    }

    public static class AnalyticsService
    {
        public static IAnalyticsService Instance { get; } = new NoAnalytics();

        sealed class NoAnalytics : IAnalyticsService
        {
            readonly string _userId = Guid.NewGuid().ToString("N");

            /// <summary>
            /// These calls do nothing here, whereas Unity's service records events and uploads
            /// them.
            /// </summary>
            public void StartDataCollection() { }
            public void StopDataCollection() { }
            public void RequestDataDeletion() { }
            public void Flush() { }
            public string GetAnalyticsUserID() => _userId;
        }
    }
}

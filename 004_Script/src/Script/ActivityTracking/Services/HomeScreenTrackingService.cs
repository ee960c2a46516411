/*
 * Listens on the Zenject SignalBus for home screen open and close signals. It logs Open on each
 * opening, and on closing it logs how many whole seconds have passed since the pending opening.
 * Initialize subscribes and Dispose unsubscribes; TryUnsubscribe does not fail for a handler that
 * is not subscribed.
 */
using System;
using Script.PriviNex.Analytics;
using Script.StudioZenject.Signals;
using Zenject;

namespace Script.ActivityTracking.Services
{
    /// <summary>
    /// Tracks each opening of the home screen and how long it stayed open.
    /// </summary>
    public class HomeScreenTrackingService : IInitializable, IDisposable
    {
        private readonly IStudioAnalyticsService _studioAnalyticsService;
        private readonly SignalBus _signalBus;
        /// <summary>
        /// Null means no opening is pending. A second open before a close restarts the timer.
        /// </summary>
        private DateTime? _openedAt;

        public HomeScreenTrackingService(IStudioAnalyticsService studioAnalyticsService, SignalBus signalBus)
        {
            _studioAnalyticsService = studioAnalyticsService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            _signalBus.Subscribe<HomeScreenOpenSignal>(HandleOpen);
            _signalBus.Subscribe<HomeScreenClosedSignal>(HandleClosed);
        }

        public void Dispose()
        {
            _signalBus.TryUnsubscribe<HomeScreenOpenSignal>(HandleOpen);
            _signalBus.TryUnsubscribe<HomeScreenClosedSignal>(HandleClosed);
        }

        private void HandleOpen()
        {
            _openedAt = DateTime.UtcNow;
            _studioAnalyticsService.TrackActivity("HomeScreen", "Open");
        }

        private void HandleClosed()
        {
            // A close with no pending open, such as a repeated close, is not reported.
            if (_openedAt == null)
                return;
            // The cast truncates, so 12.9 seconds is reported as "Close after 12s".
            _studioAnalyticsService.TrackActivity("HomeScreen", $"Close after {(int)(DateTime.UtcNow - _openedAt.Value).TotalSeconds}s");
            _openedAt = null;
        }
    }
}

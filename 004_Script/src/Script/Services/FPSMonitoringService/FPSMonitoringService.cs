/*
 * Measures how long each frame takes with a stopwatch and keeps recent frame durations in a
 * sliding window to compute an average frame rate. It raises a start event when that average falls
 * below a configured threshold and an end event when it recovers. Initialize must run before Tick,
 * because it creates the stopwatch and ties pausing to the application's focus, so ticks while
 * unfocused are ignored. Each Tick stops the stopwatch, adds the elapsed milliseconds to the
 * window, recomputes AverageFPS, checks for a threshold crossing and restarts timing for the next
 * frame. Dispose detaches the focus handler.
 */
using System;
using System.Collections.Generic;
using Script.Supports;
using UnityEngine;
using Zenject;

namespace Script.Services.FPSMonitoringService
{
    public class FPSMonitoringService : IFPSMonitoringService, ITickable, IDisposable
    {
        public event Action<int, DateTime> LowFPSStartEvent;
        public event Action<int, DateTime> LowFPSEndEvent;

        public float AverageFPS { get; private set; }
        public bool IsLowFPS { get; private set; }
        
        /// <summary>
        /// Per-frame durations in milliseconds, oldest first; _frameCount and
        /// _totalFrameTimeMilliseconds always mirror this queue's count and sum.
        /// </summary>
        private readonly Queue<int> _frameTimes = new Queue<int>();

        private readonly IStopwatch.Factory _fpsStopwatchFactory;
        private readonly int _lowFPSThreshold;
        private readonly int _msToCalculateAvgFPS;

        private int _frameCount = 0;
        private int _totalFrameTimeMilliseconds = 0;

        private bool _isPaused;
        private IStopwatch _fpsStopwatch;
        
        private long _lastFrameTime;
        private DateTime _lastFrameDate;

        /// <summary>
        /// Both config values are copied into readonly ints here, so later edits to the config
        /// asset do not reach this instance.
        /// </summary>
        public FPSMonitoringService(FPSMonitoringServiceConfig config, IStopwatch.Factory fpsStopwatchFactory)
        {
            _fpsStopwatchFactory = fpsStopwatchFactory;
            _lowFPSThreshold = config.LowFPSThreshold;
            _msToCalculateAvgFPS = config.MillisecondsToCalculateAverageFPS;
        }

        [Inject]
        public void Initialize()
        {
            // Starts paused, then follows the application's focus state.
            _isPaused = true;
            _fpsStopwatch = _fpsStopwatchFactory.Create();
            Application.focusChanged += OnApplicationFocusChanged;
            // Applies the current focus state right away, because focusChanged only fires on later
            // changes; if focused, this resumes and starts timing.
            OnApplicationFocusChanged(Application.isFocused);
        }

        private void OnApplicationFocusChanged(bool inFocus)
        {
            if (inFocus)
            {
                Resume();
            }
            else
            {
                Pause();
            }
        }

        private void Pause()
        {
            _isPaused = true;
            // Reset stops and clears the stopwatch, so time spent unfocused never counts as a
            // frame.
            _fpsStopwatch.Reset();
        }

        private void Resume()
        {
            _isPaused = false;
            _fpsStopwatch.Restart();
        }
        
        /// <summary>
        /// We consider a low FPS event any interval of time where the FPS is lower than the threshold for a duration even if it does not remain lower below the threshold.
        /// </summary>
        public void Tick()
        {
            if(_isPaused) return;
            _fpsStopwatch.Stop();

            _lastFrameDate = DateTime.Now;
            _lastFrameTime = _fpsStopwatch.ElapsedMilliseconds;
            UpdateQueuedFrameTimes((int)_fpsStopwatch.ElapsedMilliseconds);
            
            // Example: a 1000 ms window filled with 20 ms frames holds 50 frames totalling 1000
            // ms, so 50 * 1000 / 1000 = 50 FPS. If every frame in the window measured 0 ms, the
            // float division gives infinity, which never counts as low.
            AverageFPS = _frameCount * 1000f / _totalFrameTimeMilliseconds;
            UpdateLowFPSEvent();
            
            _fpsStopwatch.Restart();
        }

        private void UpdateLowFPSEvent()
        {
            if (!IsLowFPS && AverageFPS < _lowFPSThreshold)
            {
                IsLowFPS = true;

                // The start time is moved back by the duration of the frame that dropped the
                // average, so it marks when that frame began.
                DateTime lastFrameStartTime = _lastFrameDate - TimeSpan.FromMilliseconds(_lastFrameTime);
                LowFPSStartEvent?.Invoke((int)AverageFPS, lastFrameStartTime);
            }
            else if (IsLowFPS && AverageFPS >= _lowFPSThreshold)
            {
                IsLowFPS = false;

                // The end is stamped with the time of the frame that brought the average back to
                // the threshold or above.
                LowFPSEndEvent?.Invoke((int)AverageFPS, _lastFrameDate);
            }
        }

        // Add this frame to the queue. Maintain data for the last #msToCalculateAvgFPS ms
        private void UpdateQueuedFrameTimes(int timeToRenderNextFrame)
        {
            // Drops the oldest frames until the new one fits in the window. With a 1000 ms window,
            // 990 ms already stored and a 30 ms frame, frames are removed until the total plus 30
            // is at most 1000. A single frame longer than the window empties the queue and is then
            // stored alone.
            while (_totalFrameTimeMilliseconds + timeToRenderNextFrame > _msToCalculateAvgFPS && _frameTimes.Count != 0)
            {
                _totalFrameTimeMilliseconds -= _frameTimes.Dequeue();
                _frameCount--;
            }
            _totalFrameTimeMilliseconds += timeToRenderNextFrame;
            _frameTimes.Enqueue(timeToRenderNextFrame);
            _frameCount++;
        }

        public void Dispose()
        {
            // Unsubscribing keeps Application.focusChanged from calling back into this instance
            // after disposal.
            _fpsStopwatch = null;
            Application.focusChanged -= OnApplicationFocusChanged;
        }
    }
}

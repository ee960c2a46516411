/*
 * Initializes Unity Services, then starts or stops analytics data collection to follow the opt-in
 * preference. It also handles data-deletion requests, which are refused while the user is opted
 * in. Initialize cancels any earlier run, starts the asynchronous setup and subscribes to the
 * deletion signal. _listening records whether collection is running, so stopping flushes pending
 * data only when there is something to flush.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.StudioZenject.Signals;
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class UnityAnalyticsService : IInitializable, IDisposable
    {
        private readonly IUnityAnalyticsPreferences _unityAnalyticsPreferences;
        /// <summary>
        /// LazyInject resolves the analytics service on first access to Value, which happens only
        /// after setup or in handlers.
        /// </summary>
        private readonly LazyInject<IAnalyticsService> _baseUnityService;
        private readonly SignalBus _signalBus;
        
        private CancellationTokenSource _initializeCancellationTokenSource;
        private bool _listening;

        public UnityAnalyticsService(
            IUnityAnalyticsPreferences unityAnalyticsPreferences,
            LazyInject<IAnalyticsService> baseUnityService,
            SignalBus signalBus)
        {
            _unityAnalyticsPreferences = unityAnalyticsPreferences;
            _baseUnityService = baseUnityService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            // Running StopListening first means a repeated Initialize cancels a setup still in
            // progress and detaches the old preference handler.
            StopListening();
            
            var cancellationTokenSource = _initializeCancellationTokenSource = new CancellationTokenSource();
            InitializeAsync(cancellationTokenSource.Token).Forget();
            
            _signalBus.Subscribe<UnityAnalyticsDataDeletionRequestedSignal>(HandleUnityAnalyticsDataDeletionRequestedSignal);
        }

        public void Dispose()
        {
            StopListening();
            
            _signalBus.TryUnsubscribe<UnityAnalyticsDataDeletionRequestedSignal>(HandleUnityAnalyticsDataDeletionRequestedSignal);
        }

        private void StopListening()
        {
            // Flush is only called while collection was started.
            if (_listening)
            {
                _baseUnityService.Value.Flush();
            }
            _initializeCancellationTokenSource?.Cancel();
            _initializeCancellationTokenSource?.Dispose();
            _unityAnalyticsPreferences.IsOptedIn.ValueChanged -= HandleIsOptedInChanged;
            _listening = false;
        }
        
        private async UniTaskVoid InitializeAsync(CancellationToken cancellationToken)
        {
            await UnityServices.InitializeAsync();
            
            // A cancellation during service startup ends the setup by throwing, so collection is
            // not started and no preference handler is attached.
            if (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            LogAnalyticsValue();

            if (_unityAnalyticsPreferences.IsOptedIn.Value)
            {
                _baseUnityService.Value.StartDataCollection();
                _listening = true;
            }

            // Attached only after the initial state is applied, so later preference changes start
            // or stop collection.
            _unityAnalyticsPreferences.IsOptedIn.ValueChanged += HandleIsOptedInChanged;
        }

        private void HandleIsOptedInChanged(bool a, bool newValue)
        {
            if (newValue)
            {
                _baseUnityService.Value.StartDataCollection();
                // Opting in marks that data exists; a successful deletion request clears the flag.
                _unityAnalyticsPreferences.HasPreviouslyTrackedData.Value = true;
            }
            else
            {
                _baseUnityService.Value.StopDataCollection();
            }

            _listening = newValue;
            LogAnalyticsValue();
        }

        private void HandleUnityAnalyticsDataDeletionRequestedSignal(UnityAnalyticsDataDeletionRequestedSignal _)
        {
            // Deletion is only requested after the user has opted out.
            if (_unityAnalyticsPreferences.IsOptedIn.Value)
            {
                Debug.LogError("Cannot delete data while opted in.");
                return;
            }
            _baseUnityService.Value.RequestDataDeletion();
            _unityAnalyticsPreferences.HasPreviouslyTrackedData.Value = false;
        }

        private void LogAnalyticsValue()
        {
            var isOptedIn = _unityAnalyticsPreferences.IsOptedIn.Value;
            Debug.Log($"Analytics is {(isOptedIn ? "" : "not ")}enabled. Your Unity Analytics user ID is: {_baseUnityService.Value.GetAnalyticsUserID()}");
        }
    }
}

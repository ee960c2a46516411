/*
 * Shows the analytics consent dialog and stores the user's choice. The constructor fills the view
 * with the stored opted-in, already-shown and previously-tracked flags, then reacts to view
 * events. A submit writes the opt-in value, marks the dialog as shown and, when deletion was
 * requested, fires a signal asking for the tracked data to be deleted. A close sets a flag that
 * WaitUntilClosed polls.
 */
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.StudioZenject.Signals;
using Script.UI_Script.Toolkit.Views;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers
{
    public interface IUnityAnalyticsConsentController
    {
        UniTask WaitUntilClosed();
        public class Factory : PlaceholderFactory<IUnityAnalyticsConsentController>
        {
        }
    }
    
    public class UnityAnalyticsConsentController : IUnityAnalyticsConsentController
    {
        private readonly IUnityAnalyticsConsentView _view;
        private readonly IUnityAnalyticsPreferences _unityAnalyticsPreferences;
        private readonly SignalBus _signalBus;

        private bool _isClosed;

        public UnityAnalyticsConsentController(
            IUnityAnalyticsConsentView view,
            IUnityAnalyticsPreferences unityAnalyticsPreferences,
            SignalBus signalBus)
        {
            _view = view;
            _unityAnalyticsPreferences = unityAnalyticsPreferences;
            _signalBus = signalBus;

            _view.Submitted += HandleViewSubmitted;
            _view.Closed += HandleViewClosed;

            _view.Data = new IUnityAnalyticsConsentView.InitializationData
            {
                IsOptedIn = _unityAnalyticsPreferences.IsOptedIn.Value,
                HasPreviouslyConfirmed = _unityAnalyticsPreferences.HasDisplayedOptInDialog.Value,
                HasPreviouslyTrackedData = _unityAnalyticsPreferences.HasPreviouslyTrackedData.Value,
            };
        }

        /// <summary>
        /// Polls once per player loop update and returns at once if the view has already closed; it
        /// never completes if Closed is never raised.
        /// </summary>
        public async UniTask WaitUntilClosed()
        {
            while (!_isClosed)
            {
                await UniTask.Yield();
            }
        }

        private void HandleViewClosed()
        {
            _isClosed = true;
        }

        private void HandleViewSubmitted(IUnityAnalyticsConsentView.Result result)
        {
            _unityAnalyticsPreferences.IsOptedIn.Value = result.IsOptedIn;
            _unityAnalyticsPreferences.HasDisplayedOptInDialog.Value = true;
            
            if (result.DeleteData)
            {
                _signalBus.Fire<UnityAnalyticsDataDeletionRequestedSignal>();
            }
        }
    }
}

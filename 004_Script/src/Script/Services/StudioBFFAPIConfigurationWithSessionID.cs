/*
 * Supplies the BFF API configuration with an access token read from the session settings and a
 * readiness task that finishes once a session id request ends. Init, run by Zenject injection,
 * must come before WaitUntilReadyAsync, which otherwise throws.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.NorveVik;
using Studio.NorveVik.Settings;
using Zenject;

namespace Script.Services
{
    public class StudioBFFAPIConfigurationWithSessionID : StudioBFFAPIConfiguration
    {
        private ISessionSettings _sessionSettings;
        private IGalleryAPI _galleryAPI;
        private UniTaskCompletionSource _sessionIDCompletionSource;
        
        /// <summary>
        /// The getter reads the current session id on every access, and setting it always throws.
        /// </summary>
        public override string AccessToken
        {
            get => _sessionSettings.SessionId;
            set => throw new InvalidOperationException("Session ID is read-only.");
        }

        [Inject]
        public void Init(
            ISessionSettings sessionSettings,
            IGalleryAPI galleryAPI)
        {
            _sessionSettings = sessionSettings;
            _galleryAPI = galleryAPI;
            _sessionIDCompletionSource = new UniTaskCompletionSource();
            // Started without awaiting; its outcome reaches callers only through the completion
            // source.
            UpdateSessionID().Forget();
        }
        
        public override UniTask WaitUntilReadyAsync()
        {
            if (_sessionIDCompletionSource == null)
                throw new InvalidOperationException("Session ID completion source is not initialized.");
            
            return _sessionIDCompletionSource.Task;
        }
        
        private async UniTask UpdateSessionID()
        {
            // Yielding first lets Init return before the request starts.
            await UniTask.Yield();
            try
            {
                // The returned value is discarded and success only completes the readiness task.
                // Cancellation cancels the task and any other exception faults it for every
                // waiter.
                await _galleryAPI.GetSessionIdAsync(null);
                _sessionIDCompletionSource.TrySetResult();
            }
            catch (OperationCanceledException)
            {
                _sessionIDCompletionSource.TrySetCanceled();
            }
            catch (Exception ex)
            {
                _sessionIDCompletionSource.TrySetException(ex);
            }
        }
    }
}

/*
 * Adapts the generated gallery activities client to IGalleryActivitiesAPIWrapper: the base address
 * comes from the settings, and each public method forwards its arguments unchanged to a base call.
 * Initialize, called by Zenject through IInitializable, hooks session id changes, pairs the Bearer
 * prefix with the Authorization key and starts an async step that fetches or copies the session
 * id. WaitUntilInitializedAsync hands out that step's task. Dispose unhooks the event and cancels
 * the shared token source before disposing the base.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.Backend.Api;
using Studio.Backend.Model;
using Studio.NorveVik;
using Studio.NorveVik.Settings;
using Zenject;

namespace Script.Backend
{
    public class GalleryActivitiesAPIWrapper : GalleryActivitiesApi,
        IGalleryActivitiesAPIWrapper,
        IInitializable
    {
        private readonly CancellationTokenSource _shutdownCancellationTokenSource = new CancellationTokenSource();
        private readonly ISessionSettings _session;
        private readonly IGalleryAPI _galleryAPI;
        /// <summary>
        /// Null until Initialize runs, so WaitUntilInitializedAsync must not be called before it.
        /// </summary>
        private Task _initializationCompleted;

        public GalleryActivitiesAPIWrapper(ISessionSettings session,
            IGalleryAPI galleryAPI,
            IBackendAPISettings apiSettings) : base(apiSettings.BaseEndpoint)
        {
            _session = session;
            _galleryAPI = galleryAPI;
        }

        public void Initialize()
        {
            // Hooking the event before the async step starts means an id produced during that step
            // still reaches the key.
            _session.SessionIdChanged += OnSessionIdChanged;
            Configuration.ApiKeyPrefix.Add("Authorization", "Bearer");
            _initializationCompleted = InitializeInternalAsync(_shutdownCancellationTokenSource.Token);
        }

        public UniTask WaitUntilInitializedAsync()
        {
            return _initializationCompleted.AsUniTask();
        }

        public void Dispose()
        {
            _session.SessionIdChanged -= OnSessionIdChanged;
            // Cancel must come before disposal, since cancelling a disposed token source throws
            // ObjectDisposedException.
            _shutdownCancellationTokenSource.Cancel();
            _shutdownCancellationTokenSource.Dispose();
            base.Dispose();
        }

        public Task<GalleryModelListResponse> GetGalleryActivitiesEventIdModelsAsync(int eventId,
            int? page = default,
            int? pageSize = default,
            string galleryPublishDateFilter = default,
            string sortType = default,
            string sortOrder = default,
            string searchText = default,
            CancellationToken cancellationToken = default)
        {
            return GalleryActivitiesEventIdModelsGetAsync(eventId,
                page,
                pageSize,
                galleryPublishDateFilter,
                sortType,
                sortOrder,
                searchText,
                cancellationToken);
        }
        
        public Task<Studio.Backend.Client.ApiResponse<GalleryModelListResponse>> GetWithHttpInfoGalleryActivitiesEventIdModelsAsync(
            int eventId,
            int? page = default,
            int? pageSize = default,
            string galleryPublishDateFilter = default,
            string sortType = default,
            string sortOrder = default,
            string searchText = default,
            CancellationToken cancellationToken = default
        )
        {
            // Same query, but returns the client's ApiResponse wrapper instead of only the body.
            return GalleryActivitiesEventIdModelsGetWithHttpInfoAsync(eventId,
                page,
                pageSize,
                galleryPublishDateFilter,
                sortType,
                sortOrder,
                searchText,
                cancellationToken);
        }

        public Task<GalleryActivityListResponse> GetGalleryActivitiesAsync(CancellationToken cancellationToken = default)
        {
            return GalleryActivitiesGetAsync(cancellationToken);
        }

        //! Returns <see cref="Studio.Backend.Model.GalleryActivityListResponse"/>
        public Task<Studio.Backend.Client.ApiResponse<GalleryActivityListResponse>> GetWithHttpInfoGalleryActivitiesAsync(
            CancellationToken cancellationToken = default)
        {
            return GalleryActivitiesGetWithHttpInfoAsync(cancellationToken);
        }

        private void OnSessionIdChanged()
        {
            // Overwrites any earlier value, so each change of session id replaces the key.
            Configuration.ApiKey["Authorization"] = _session.SessionId;
        }

        private async Task InitializeInternalAsync(CancellationToken token)
        {
            // Without an id, the gallery API is asked for one and the key is left to the change
            // handler; with an id, it is copied into the key at once.
            if (string.IsNullOrEmpty(_session.SessionId))
            {
                await _galleryAPI.GetSessionIdAsync();
            }
            else
            {
                OnSessionIdChanged();
            }
        }
    }
}

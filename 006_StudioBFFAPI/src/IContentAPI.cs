using System.Threading;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IContentAPI
    {
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<NotificationsResponseDTO>> GetCriticalNotificationsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, string locale, CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<ExternalLinksResponseDTO>> GetExternalLinksAsync(string locale, CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<FeaturedItemsResponseDTO>> GetFeaturedItemsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, string locale, CancellationToken cancellationToken = default(CancellationToken));
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<FeedbackNotificationsResponseDTO>> GetFeedbackNotificationsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType, string osVersion, string locale, CancellationToken cancellationToken = default(CancellationToken));
    }
}

using System.Threading;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IBLMembershipAPI
    {
        /// <param name="cancellationToken">Optional cancellation token to cancel the request.</param>
        Cysharp.Threading.Tasks.UniTask<Studio.Common.Client.APIResponse<BLMembershipAuthorizeResponseDTO>> GetBLMembershipAsync(CancellationToken cancellationToken = default(CancellationToken));
    }
}

using System.Threading;
using System.Threading.Tasks;

namespace Studio.Backend.Client
{
    /// <summary>
    /// Contract for asynchronous RESTful API interactions.
    /// </summary>
    public interface IAsynchronousClient
    {
        Task<ApiResponse<T>> GetAsync<T>(string path, RequestOptions options, IReadableConfiguration configuration = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}

namespace Studio.Backend.Client
{
    /// <summary>
    /// Contract for synchronous RESTful API interactions.
    /// </summary>
    public interface ISynchronousClient
    {
        ApiResponse<T> Get<T>(string path, RequestOptions options, IReadableConfiguration configuration = null);
    }
}

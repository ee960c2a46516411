using Cysharp.Threading.Tasks;

namespace Studio.Common.Client {
    public interface IAPIClientConfiguration {
        string BasePath { get; }
        string AccessToken { get; }

        /// <summary>
        /// Completes once AccessToken may be read.
        /// </summary>
        UniTask WaitUntilReadyAsync();
    }
}

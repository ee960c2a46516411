using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Studio.Common.Client {
    /// <summary>
    /// The settings of one API client kept as an asset: the service's base path and the bearer
    /// token. Subclasses may supply the token from elsewhere and say when it is ready.
    /// </summary>
    public class APIClientConfiguration : ScriptableObject, IAPIClientConfiguration {
        [SerializeField] string _basePath;
        [SerializeField] string _accessToken;

        public virtual string BasePath {
            get => _basePath;
            set => _basePath = value;
        }

        public virtual string AccessToken {
            get => _accessToken;
            set => _accessToken = value;
        }

        public virtual UniTask WaitUntilReadyAsync() {
            return UniTask.CompletedTask;
        }
    }
}

using System.Net.Http;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.API;

namespace Studio.NorveVik
{
    public interface IStudioServerStatusAPI
    {
        UniTask<bool> CheckOnlineStatusAsync();
        UniTask<bool> IsServerOnlineAsync();
    }

    /// <summary>
    /// Asks the service whether it is up; false when it is in maintenance or does not answer.
    /// </summary>
    public class StudioServerStatusAPI : APIBase, IStudioServerStatusAPI
    {
        private class Status
        {
            public bool IsOnline { get; set; }
        }

        public StudioServerStatusAPI(IStudioServerStatusAPISettings settings) : base(settings.BaseUrl, null) {}

        public async UniTask<bool> CheckOnlineStatusAsync()
        {
            var status = await SendAsync<Status>(HttpMethod.Get, "status");
            return status?.IsOnline == true;
        }

        public UniTask<bool> IsServerOnlineAsync()
        {
            return CheckOnlineStatusAsync();
        }
    }
}

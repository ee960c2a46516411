/*
 * Reports tracked activities to the analytics service as a POST to "activities", carrying the
 * session's bearer header from APIBase.
 */
using System.Net.Http;
using Cysharp.Threading.Tasks;
using Studio.NorveVik.Models.Account;
using Studio.NorveVik.Settings;
using Studio.NorveVik.Settings.Interfaces;

namespace Studio.NorveVik.API
{
    public interface IAnalyticsAPI
    {
        UniTask<bool> RequestTrackActivityAsync(int eventCode, string feature, string[] args);
    }

    /// <summary>
    /// Reports a tracked activity to the service; true when it was accepted.
    /// </summary>
    public class AnalyticsAPI : APIBase, IAnalyticsAPI
    {
        public AnalyticsAPI(IAnalyticsAPISettings settings, ISessionSettings session) : base(settings.BaseUrl, session) {}

        public async UniTask<bool> RequestTrackActivityAsync(int eventCode, string feature, string[] args)
        {
            var response = await SendAsync<AccountResponse>(HttpMethod.Post, "activities", new { eventCode, feature, args });
            // True only for return code 0; a failed call makes SendAsync give null, and so false.
            return response?.ReturnCode == 0;
        }
    }
}

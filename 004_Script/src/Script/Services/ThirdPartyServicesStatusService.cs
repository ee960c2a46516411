/*
 * Reports whether the PriviNex service is online. It queries the status API at most once every 60
 * seconds and returns the stored flag between queries.
 */
using System;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;

namespace Script.Services
{
    public class ThirdPartyServicesStatusService : IThirdPartyServicesStatusService
    {
        private const int k_UpdateIntervalSeconds = 60;

        private readonly IThirdPartyServicesStatusAPI _thirdPartyServicesStatusAPI;

        /// <summary>
        /// MinValue makes sure the first call always queries.
        /// </summary>
        private DateTime _lastUpdate = DateTime.MinValue;
        private bool _isPriviNexServiceAvailable;
        
        public ThirdPartyServicesStatusService(IThirdPartyServicesStatusAPI thirdPartyServicesStatusAPI)
        {
            _thirdPartyServicesStatusAPI = thirdPartyServicesStatusAPI;
        }
        
        public async UniTask<bool> IsPriviNexServiceAvailableAsync()
        {
            await UpdateThirdPartyServicesStatus();
            return _isPriviNexServiceAvailable;
        }

        private async Task UpdateThirdPartyServicesStatus()
        {
            if (DateTime.Now - _lastUpdate < TimeSpan.FromSeconds(k_UpdateIntervalSeconds))
            {
                return;
            }

            // The time is stamped before the await, so calls made while a request is pending, or
            // after it throws, reuse the stored flag until 60 seconds pass.
            _lastUpdate = DateTime.Now;
            
            var response = await _thirdPartyServicesStatusAPI.GetServicesStatusAsync();
            // A response without data counts as the service being unavailable.
            if (response.Data is null)
            {
                _isPriviNexServiceAvailable = false;
                return;
            }
            
            _isPriviNexServiceAvailable = response.Data.IsPriviNexOnline;
        }
    }
}

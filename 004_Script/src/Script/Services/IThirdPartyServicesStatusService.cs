/*
 * Asynchronously reports whether the PriviNex service is available, as a bool.
 */
using Cysharp.Threading.Tasks;

namespace Script.Services
{
	public interface IThirdPartyServicesStatusService
	{
		UniTask<bool> IsPriviNexServiceAvailableAsync();
	}
}

/*
 * Try-pattern lookup mapping an original URI string to a redirect URI.
 */
namespace Script.Services
{
	public interface IExternalEndPointsMapService
	{
		public bool TryGetRedirectUriString(string originalUri, out string redirectUri);
	}
}


/*
 * Exposes a long identifier for the current application launch.
 */
namespace Script.Services.Info
{
	public interface IAppLaunchIDService
	{
		long CurrentAppLaunchID { get; }

	}
}

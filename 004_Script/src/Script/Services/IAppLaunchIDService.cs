/*
 * Exposes the current app launch ID as a read-only long.
 */
namespace Script.Services
{
    public interface IAppLaunchIDService
    {
        long CurrentAppLaunchID { get; }
    }
}

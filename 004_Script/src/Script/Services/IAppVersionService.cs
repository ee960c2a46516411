/*
 * Exposes one read-only flag telling whether the app is early access.
 */
namespace Script.Services
{
    public interface IAppVersionService
    {
        bool IsEarlyAccess { get; }
    }
}

/*
 * Reports that the running app is never an early-access build.
 */
namespace Script.Services
{
    public class AppVersionService : IAppVersionService
    {
        public bool IsEarlyAccess => false;
    }
}

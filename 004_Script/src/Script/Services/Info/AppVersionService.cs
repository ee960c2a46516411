/*
 * Reads the client version info from the local repository once, at construction, and reports its
 * version. Early access is always reported as false.
 */
namespace Script.Services.Info
{
    public class AppVersionService : IAppVersionService
    {
        private readonly LocalRepository _localRepository;
        private readonly VersionInfoForClient _clientVersionInfo;

        public AppVersionService(LocalRepository localRepository)
        {
            _localRepository = localRepository;
            _clientVersionInfo = _localRepository.getVersionInfo();
        }

        public bool IsEarlyAccess => false;
        
        public Version_Date AppVersion => _clientVersionInfo.version;
    }
}

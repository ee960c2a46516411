using Zenject;
using System.Runtime.InteropServices;

namespace Script.Services
{
    public class TitlebarService : IInitializable
    {
        private readonly LocalRepository _localRepository;
        
        public TitlebarService(LocalRepository localRepository)
        {
            _localRepository = localRepository;
        }

        public void Initialize()
        {
            var currentVersionInfo = _localRepository.getVersionInfo();
            var versionText = "v" + (currentVersionInfo != null ? currentVersionInfo.version.ToStringForDisplay() : "null");
#if UNITY_EDITOR || UNITY_STANDALONE_WIN || UNITY_STANDALONE_OSX
            setWindowTitle("Studio " + versionText);
#endif
        }

        [DllImport("WindowHandler", EntryPoint = "setWindowTitle")]
        static extern void setWindowTitle(string title);
    }
}

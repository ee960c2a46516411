/*
 * Registers PartDesignerService with four settings: the local cache folder, the file that records
 * the application path, a remote configuration address that supplies the download URL, and a
 * fallback download page.
 */
using Script.Services;
using Studio.Common.Path;
using UnityEngine;
using Zenject;

namespace Script.StudioZenject
{
    [CreateAssetMenu(fileName = "PartDesignerScriptableObjectInstaller", menuName = "Installers/PartDesignerScriptableObjectInstaller")]
    public class PartDesignerScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [Tooltip("PartDesigner Cached directory")]
        [SerializeField]
        private DynamicPathBase PartDesignerLocalCacheDirectory;
        
        [Tooltip("PartDesigner Download URL Remote Configuration")]
        [SerializeField]
        private string DownloadPathRemoteConfiguration = "https://storage.example/PartDesigner/download_url.txt";
        
        [Tooltip("Path to file storing the path to the PartDesigner application.")]
        [SerializeField]
        private DynamicPathBase PartDesignerApplicationPath;

        [Tooltip("Backup PartsDesigner Download URL")] [SerializeField]
        private string BackupDownloadPage = "https://www.partshop.example/v3/studio/download.page";
        
        public override void InstallBindings()
        {
            // Both DynamicPathBase references are read while bindings install, so both must be
            // assigned. All four arguments are strings, so they reach the service's string
            // parameters in the order given, and reordering them swaps the values. Any existing
            // IPartDesignerService binding is kept.
            Container.BindInterfacesToIfNotBound<IPartDesignerService, PartDesignerService>()?.AsSingle()
                .WithArguments(PartDesignerLocalCacheDirectory.Path,
                    PartDesignerApplicationPath.Path, DownloadPathRemoteConfiguration,
                    BackupDownloadPage)
                .NonLazy();
        }
    }
}

/*
 * Zenject installer asset that binds the production BackendAPISettings asset as a single instance
 * under its own type and its interfaces, including IBackendAPISettings. It binds
 * GalleryActivitiesAPIWrapper as a singleton the same way, so the container builds the wrapper
 * from those settings and calls its Initialize through IInitializable.
 */
using Infohazard.Core;
using Studio.NorveVik;
using Studio.NorveVik.Settings;
using UnityEngine;
using Zenject;

namespace Script.Backend
{
    [CreateAssetMenu(fileName = "BackendAPIInstaller", menuName = "Installers/BackendAPIInstaller")]
    public class BackendAPIInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// Folder path shared by both Expandable attributes below.
        /// </summary>
        private const string KAssetSaveLocation = "Data/";

        [SerializeField]
        [Expandable(false, KAssetSaveLocation, true, false, new[] { typeof(IBackendAPISettings) })]
        private BackendAPISettings productionBackendAPISettings;

        [SerializeField]
        [Expandable(false, KAssetSaveLocation, true, false, new[] { typeof(IBackendAPISettings) })]
        private BackendAPISettings qaBackendAPISettings;

        public override void InstallBindings()
        {
            BackendAPISettings apiSettings = productionBackendAPISettings;

            Container.BindInterfacesAndSelfTo<BackendAPISettings>()
                .FromInstance(apiSettings)
                .AsSingle();

            Container.BindInterfacesAndSelfTo<GalleryActivitiesAPIWrapper>()
                .AsSingle();
        }
    }
}

/*
 * Registers FPS monitoring: the serialized config asset is bound as one instance for
 * FPSMonitoringService to receive. The service is bound to its interfaces and created eagerly once
 * the container finishes installing.
 */
using Infohazard.Core;
using Script.Services.FPSMonitoringService;
using UnityEngine;
using Zenject;

namespace Script.StudioZenject
{
    [CreateAssetMenu(fileName = "FPSMonitoringServiceScriptableObjectInstaller", menuName = "Installers/FPSMonitoringServiceScriptableObjectInstaller")]
    public class FPSMonitoringServiceScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField, Expandable(false, null, true, false)]
        private FPSMonitoringServiceConfig config;
        
        public override void InstallBindings()
        {
            Container.BindInstance(config)
                .AsSingle();
            Container.BindInterfacesTo<FPSMonitoringService>()
                .AsSingle()
                .NonLazy();
        }
    }
}

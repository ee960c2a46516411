/*
 * Zenject installer asset that binds its serialized settings unless the settings type is already
 * bound. It then binds FeaturedItemService to its interfaces as a single shared instance when
 * those interfaces are not bound yet.
 */
using Script.StudioZenject;
using UnityEngine;
using Zenject;

namespace Script.Services.FeaturedItems
{
    [CreateAssetMenu(fileName = "FeaturedItemServiceScriptableObjectInstaller", menuName = "Installers/FeaturedItemServiceScriptableObjectInstaller")]
    public class FeaturedItemServiceScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField] private FeaturedItemServiceSettings _settings = new FeaturedItemServiceSettings();

        public override void InstallBindings()
        {
            if (!Container.HasBinding<FeaturedItemServiceSettings>())
            {
                Container.BindInstance(_settings);
            }

            ((ScopeConcreteIdArgConditionCopyNonLazyBinder)Container.BindInterfacesToIfNotBound<IFeaturedItemService, FeaturedItemService>())?.AsSingle();
        }
    }
}

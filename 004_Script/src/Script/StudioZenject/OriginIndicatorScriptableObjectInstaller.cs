/*
 * Creates the origin indicator from its prefab at the world origin, with no parent, while bindings
 * install. It stores the object in CreatedOriginIndicator and passes it to OriginIndicatorService,
 * which is bound to its interfaces and created eagerly.
 */
using Script.Services;
using UnityEngine;
using Zenject;

namespace Script.StudioZenject
{
    [CreateAssetMenu(fileName = "OriginIndicatorScriptableObjectInstaller", menuName = "Installers/OriginIndicatorScriptableObjectInstaller")]
    public class OriginIndicatorScriptableObjectInstaller : ScriptableObjectInstaller
    {
        [SerializeField]
        private GameObject _originIndicatorPrefab;

        public GameObject CreatedOriginIndicator { get; private set; }
        
        public override void InstallBindings()
        {
            CreatedOriginIndicator = Container.InstantiatePrefab(_originIndicatorPrefab, Vector3.zero, Quaternion.identity, null);
            Container.BindInterfacesTo<OriginIndicatorService>().AsSingle().WithArguments(CreatedOriginIndicator)
                .NonLazy();
        }
    }
}

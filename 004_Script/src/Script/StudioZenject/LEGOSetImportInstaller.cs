/*
 * Registers the set-import feature: a settings asset, the relationship API, two import-method
 * classes, five services and a factory for default set categories. The settings asset is bound to
 * every interface of its runtime type, so the field only needs some ScriptableObject that
 * implements the suggestion settings interface. Services bound through BindInterfacesToIfNotBound
 * keep any binding an earlier installer made, while the API and the import-method classes are
 * always bound.
 */
using Infohazard.Core;
using Script.Services.LEGOSetImport;
using static Script.Services.LEGOSetImport.DefaultLEGOSetCategory;
using Studio.NorveVik.API;
using UnityEngine;
using Zenject;

namespace Script.StudioZenject
{
    [CreateAssetMenu(fileName = "LEGOSetImportInstaller", menuName = "Installers/LEGOSetImportInstaller")]
    public class LEGOSetImportInstaller : ScriptableObjectInstaller
    {
        [SerializeField, Expandable(false, "Data", true, false, typeof(ILEGOSetSuggestionServiceSettings))]
        private ScriptableObject _suggestionServiceSettings;
        
        public override void InstallBindings()
        {
            //Setup bindings to fetch the injected settings
            if (!Container.HasBinding<ILEGOSetSuggestionServiceSettings>())
                Container.BindInterfacesTo(_suggestionServiceSettings.GetType()).FromInstance(_suggestionServiceSettings).AsSingle();
            
            Container.BindInterfacesAndSelfTo<ItemRelationshipAPI>()?.AsSingle();

            Container.BindInterfacesAndSelfTo<LEGOSetImportMethodPalette>()?.AsSingle();

            Container.BindInterfacesAndSelfTo<LEGOSetImportMethodLooseParts>()?.AsSingle();
            
            Container.BindInterfacesToIfNotBound<ILEGOSetInfoService,LEGOSetInfoService>()?.AsSingle();
            
            Container.BindInterfacesToIfNotBound<ILEGOSetImportService,LEGOSetImportService>()?.AsSingle();

            Container.BindInterfacesToIfNotBound<ILEGOSetSuggestionService, LEGOSetSuggestionService>()?.AsSingle();

            Container.BindInterfacesToIfNotBound<IPartReplacementService, PartReplacementService>()?.AsSingle();

            Container.BindInterfacesToIfNotBound<ILEGOSetListService, LEGOSetListService>()?.AsSingle();

            // Each factory call builds a new category from its InitializationData; AsSingle shares
            // one factory instance.
            Container.BindFactory<InitializationData, DefaultLEGOSetCategory, DefaultLEGOSetCategory.Factory>()
                .AsSingle();
        }
    }
}

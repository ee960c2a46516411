/*
 * Builds a separate home-screen gallery preference set for each of three tab controllers, using
 * seven template preference assets assigned in the inspector. InstallBindings calls
 * CreatePreferencesFor once per controller type. Each call clones every template and wraps the
 * clones in a HomeScreenGalleryPreferences named after the controller's full type name. It then
 * hands that object to that controller alone through a conditional binding and starts a preference
 * manager for it. The serialized template fields are never handed out directly; only the clones
 * are.
 */
using Studio.NorveVik.Enums.Gallery;
using Infohazard.Core;
using Script.Preference;
using Script.Preference.Framework;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using UnityEngine;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    [CreateAssetMenu(fileName = "HomeScreenGalleryPreferencesInstaller",
        menuName = "Data/Installers/HomeScreenGalleryPreferencesInstaller")]
    public class HomeScreenGalleryPreferencesScriptableObjectInstaller : ScriptableObjectInstaller
    {
        /// <summary>
        /// Folder passed to every field's inspector attribute as the save location for the
        /// preference assets it shows.
        /// </summary>
        private const string k_AssetSaveLocation = "Data/Preferences/HomeScreenGalleryPreferences";

        /// <summary>
        /// Each field holds a template asset and names the IPreference type it must implement; the
        /// casts in CreatePreferencesFor throw InvalidCastException if the assigned asset does not
        /// implement that interface.
        /// </summary>
        [SerializeField]
        [Expandable(
            allowCreatingNew: false,
            saveLocation: k_AssetSaveLocation,
            includePropertiesFromParent: true,
            makeReadonly: false,
            typeof(IPreference<string>))]
        private ScriptableObject _categoryNameFilter;

        [SerializeField]
        [Expandable(
            allowCreatingNew: false,
            saveLocation: k_AssetSaveLocation,
            includePropertiesFromParent: true,
            makeReadonly: false,
            typeof(IPreference<SortType>))]
        private ScriptableObject _sortType;

        [SerializeField]
        [Expandable(
            allowCreatingNew: false,
            saveLocation: k_AssetSaveLocation,
            includePropertiesFromParent: true,
            makeReadonly: false,
            typeof(IPreference<SortOrder>))]
        private ScriptableObject _sortOrder;

        [SerializeField]
        [Expandable(
            allowCreatingNew: false,
            saveLocation: k_AssetSaveLocation,
            includePropertiesFromParent: true,
            makeReadonly: false,
            typeof(IPreference<PublishedFilter>))]
        private ScriptableObject _publishDateFilter;

        [SerializeField]
        [Expandable(
            allowCreatingNew: false,
            saveLocation: k_AssetSaveLocation,
            includePropertiesFromParent: true,
            makeReadonly: false,
            typeof(IPreference<VisibilityFilter>))]
        private ScriptableObject _visibilityFilter;

        [SerializeField]
        [Expandable(
            allowCreatingNew: false,
            saveLocation: k_AssetSaveLocation,
            includePropertiesFromParent: true,
            makeReadonly: false,
            typeof(IPreference<PublishStatus>))]
        private ScriptableObject _myModelsPublishStatusFilter;
        
        [SerializeField]
        [Expandable(
            allowCreatingNew: false,
            saveLocation: k_AssetSaveLocation,
            includePropertiesFromParent: true,
            makeReadonly: false,
            typeof(IPreference<MyModelsSortType>))]
        private ScriptableObject _myModelsSortType;
        
        /// <summary>
        /// Three calls produce three preference objects and three managers; a further tab
        /// controller would need its own call here.
        /// </summary>
        public override void InstallBindings()
        {
            CreatePreferencesFor<HomeScreenGalleryTabController>();
            CreatePreferencesFor<HomeScreenMyStudioTabController>();
            CreatePreferencesFor<HomeScreenMyLikesTabController>();
        }

        private void CreatePreferencesFor<T>()
        {
            // Instantiate clones the template, so each tab controller reads and writes its own
            // copy instead of all three tabs sharing the values held by one asset.
            var categoryNameFilter = (IPreference<string>)Instantiate(_categoryNameFilter);
            var sortType = (IPreference<SortType>)Instantiate(_sortType);
            var sortOrder = (IPreference<SortOrder>)Instantiate(_sortOrder);
            var publishDateFilter = (IPreference<PublishedFilter>)Instantiate(_publishDateFilter);
            var visibilityFilter = (IPreference<VisibilityFilter>)Instantiate(_visibilityFilter);
            var myModelsPublishStatusFilter = (IPreference<PublishStatus>)Instantiate(_myModelsPublishStatusFilter);
            var myModelsSortType = (IPreference<MyModelsSortType>)Instantiate(_myModelsSortType);

            // The full type name differs for each of the three calls, so each instance gets a
            // different first argument, for example the namespace-qualified name of
            // HomeScreenGalleryTabController.
            var preferenceObject = new HomeScreenGalleryPreferences(typeof(T).FullName, categoryNameFilter, sortType,
                sortOrder,
                publishDateFilter, visibilityFilter, myModelsPublishStatusFilter,myModelsSortType);
            // Runs once per call, so every interface of HomeScreenGalleryPreferences ends up with
            // three bindings, one per tab, each tied by AsCached to its own instance.
            Container.BindInterfacesTo<HomeScreenGalleryPreferences>().FromInstance(preferenceObject).AsCached();

            // This conditional binding gives controller T exactly this instance when it asks for
            // IHomeScreenGalleryPreferences.
            Container.Bind<IHomeScreenGalleryPreferences>().FromInstance(preferenceObject)
                .WhenInjectedInto<T>();

            // AsCached rather than AsSingle lets the same manager type be bound once per tab, each
            // with its own preference object; NonLazy creates each manager at container startup
            // instead of on first request.
            Container.BindInterfacesTo<PreferenceManager<HomeScreenGalleryPreferencesData>>()
                .AsCached().WithArguments(preferenceObject).NonLazy();
        }
    }
}

/*
 * Wires the home-screen gallery preferences into a Zenject container. The given preference object
 * is bound to every interface its runtime type implements. A preference manager is then bound with
 * that object and a migrator. The migrator is given the reader and the old key, and maps each
 * comma-separated field of the old value into HomeScreenGalleryPreferencesData.
 */
using Script.Preference;
using Script.Preference.Framework;
using Script.Preference.Framework.Migration;
using Studio.NorveVik.Enums.Gallery;
using Zenject;

namespace Script.StudioZenject.PreferenceInstallers
{
    public class HomeScreenGalleryPreferencesInstaller : Installer<IHomeScreenGalleryPreferences, HomeScreenGalleryPreferencesInstaller>           
    {
        readonly IHomeScreenGalleryPreferences _preferenceObject;
        readonly IPreferenceReader _preferenceReader;
        /// <summary>
        /// Key of the old comma-separated value that the migrator is given to read.
        /// </summary>
        const string k_HomeScreenPrefOldKey = "HomeScreenConfig";
        public HomeScreenGalleryPreferencesInstaller(IHomeScreenGalleryPreferences preferenceObject, IPreferenceReader preferenceReader)
        {
            _preferenceObject = preferenceObject;
            _preferenceReader = preferenceReader; 
        }

        public override void InstallBindings()
        {
            // Skips binding when the container already has one for this interface, so an earlier
            // binding is kept and no duplicate is added.
            if (!Container.HasBinding<IHomeScreenGalleryPreferences>())
            {
                // Binds by the object's runtime type, so every interface it implements resolves to
                // this same instance, not only IHomeScreenGalleryPreferences.
                Container.BindInterfacesTo(_preferenceObject.GetType())
                    .FromInstance(_preferenceObject)
                    .AsSingle();
            }

            // Each migrator handles one comma-separated field of the old value in order, so this
            // list must match the old field order; reordering writes values into the wrong fields.
            // The old gallery-expanded flag is read and no longer kept.
            var valueMigrations = new System.Collections.Generic.List<IStringValueMigrator<HomeScreenGalleryPreferencesData>>
            {
                new StringToIntMigrator<HomeScreenGalleryPreferencesData>(
                    (ref HomeScreenGalleryPreferencesData data, int value) => data.CategoryNameFilter = ((CategoryFilter)value).ToString()),
                    
                new StringToIntMigrator<HomeScreenGalleryPreferencesData>(
                    (ref HomeScreenGalleryPreferencesData data, int value) => data.SortType = (SortType)value),
                    
                new StringToIntMigrator<HomeScreenGalleryPreferencesData>(
                    (ref HomeScreenGalleryPreferencesData data, int value) => data.SortOrder = (SortOrder)value),
                    
                new StringToIntMigrator<HomeScreenGalleryPreferencesData>(
                    (ref HomeScreenGalleryPreferencesData data, int value) => data.PublishDateFilter = (PublishedFilter)value),
                    
                new StringToIntMigrator<HomeScreenGalleryPreferencesData>(
                    (ref HomeScreenGalleryPreferencesData data, int value) => data.VisibilityFilter = (VisibilityFilter)value),
                    
                new StringToBoolMigrator<HomeScreenGalleryPreferencesData>(
                    (ref HomeScreenGalleryPreferencesData data, bool value) => { }),

                new StringToEnumMigrator<HomeScreenGalleryPreferencesData, PublishStatus>(
                    (ref HomeScreenGalleryPreferencesData data, PublishStatus value) => data.MyModelsPublishStatusFilter = value)
            };

            // The first field is stored as an enum name. For example, an old value of 2 becomes
            // the name of the CategoryFilter member equal to 2, or the text "2" if no member has
            // that value. The next four fields are cast straight to their enums, and the bool
            // field's value is discarded.
            var migrator = new SeparatedValuePreferenceMigrator<HomeScreenGalleryPreferencesData>(",", k_HomeScreenPrefOldKey, valueMigrations, _preferenceReader);

            // The preference object and migrator are passed as constructor arguments. NonLazy
            // creates the manager as soon as the container is resolved, not on first request.
            Container
                .BindInterfacesTo<PreferenceManager<HomeScreenGalleryPreferencesData>>()
                .AsSingle().WithArguments(_preferenceObject, migrator)
                .NonLazy();
        }
    }
}

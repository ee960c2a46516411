/*
 * Binds each configured app directory path as a singleton path object in the Zenject container,
 * and points the web request layer at the temporary cache path. The paths come from
 * DynamicPathBase assets assigned in the inspector. The first nine bindings pass the path through
 * as stored, while the LDraw, new-parts, new-parts-updates, patcher and patcher zip paths are
 * first made absolute. OnValidate runs in the editor and throws when some of the required path
 * assets are missing or have an empty path, listing all of them in one message.
 */
using System.Text;
using UnityEngine;
using Zenject;
using Studio.Common.Path;
using System.IO;
using UnityEngine.SceneManagement;
using Script.Supports.StudioPath;


using AppDirectory = Script.Supports.StudioPath.AppDirectory;

namespace Script.StudioZenject.MonoInstallers
{
    public class StudioPathMonoInstaller : MonoInstaller
    {
        [Tooltip("Root path to the Studio App's Data")]
        [SerializeField] private DynamicPathBase _appFolderPath;
        [Tooltip("Current Directory to Studio App")]
        [SerializeField] private DynamicPathBase _currentDirectory;
        [Tooltip("Path where custom parts are stored (the parent directory for colliders and connectivity).")]
        [SerializeField] private DynamicPathBase _customPartsPath;
        [Tooltip("Path where colliders for custom parts are stored.")]
        [SerializeField] private DynamicPathBase _customColliderPath;
        [Tooltip("Path where connectivity for custom parts are stored.")]
        [SerializeField] private DynamicPathBase _customConnectivityPath;
        [Tooltip("Path where temporary files are saved.")]
        [SerializeField] private UnityTemporaryCachePath _temporaryCachePath;
        [Tooltip("Path where thumbnail cache are saved.")]
        [SerializeField] private DynamicPathBase _thumbnailCachePath;
        
        [Tooltip("Path where cached Stud.io Application data are saved.")]
        [SerializeField] private DynamicPathBase _cachedApplicationDataDirectory;
        [Tooltip("Path to cached gallery models.")]
        [SerializeField] private DynamicPathBase _cachedGalleryDataDirectory;
        [Tooltip("Path to LDraw library.")]
        [SerializeField] private DynamicPathBase _ldrawHomeDirectory;
        [Tooltip("Path to new parts directory.")]
        [SerializeField] private DynamicPathBase _newPartsDirectory;
        [Tooltip("Path where new parts are downloaded.")]
        [SerializeField] private DynamicPathBase _newPartsUpdatesDirectory;
        [Tooltip("Path to patcher directory.")]
        [SerializeField] private DynamicPathBase _patcherDirectory;
        [Tooltip("Path to patcher update zip file.")]
        [SerializeField] private DynamicPathBase _patcherUpdateZipFile;
        
        /// <summary>
        /// IfNotBound leaves in place any binding the container already has for a type, so an
        /// installer that ran earlier wins. AsSingle with NonLazy builds one instance of each type
        /// at install time, and WithArguments passes the path string as a constructor argument.
        /// </summary>
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfToIfNotBound<ThumbnailCacheDirectory>()
                .AsSingle()
                .WithArguments(_thumbnailCachePath.Path)
                .NonLazy();
            Container.BindInterfacesAndSelfToIfNotBound<TemporaryCacheDirectory>()
                .AsSingle()
                .WithArguments(_temporaryCachePath.Path)
                .NonLazy();

            Container.BindInterfacesAndSelfToIfNotBound<AppDirectory>()
                .AsSingle()
                .WithArguments(_appFolderPath.Path)
                .NonLazy();
            Container.BindInterfacesAndSelfToIfNotBound<CustomPartsDirectory>()
                .AsSingle()
                .WithArguments(_customPartsPath.Path)
                .NonLazy();
            Container.BindInterfacesAndSelfToIfNotBound<CustomColliderDirectory>()
                .AsSingle()
                .WithArguments(_customColliderPath.Path)
                .NonLazy();
            Container.BindInterfacesAndSelfToIfNotBound<CustomConnectivityDirectory>()
                .AsSingle()
                .WithArguments(_customConnectivityPath.Path)
                .NonLazy();
            Container.BindInterfacesAndSelfToIfNotBound<CurrentDirectory>()
                .AsSingle()
                .WithArguments(_currentDirectory.Path)
                .NonLazy();
            Container.BindInterfacesAndSelfToIfNotBound<CachedApplicationDataDirectory>()
                .AsSingle()
                .WithArguments(_cachedApplicationDataDirectory.Path)
                .NonLazy();
            Container.BindInterfacesAndSelfToIfNotBound<CachedGalleryDataDirectory>()
                .AsSingle()
                .WithArguments(_cachedGalleryDataDirectory.Path)
                .NonLazy();
            // Path.GetFullPath resolves a relative path against the process's current working
            // directory, so these five bindings receive absolute paths; for example, a stored path
            // ldraw with working directory /app becomes /app/ldraw.
            Container.BindInterfacesAndSelfToIfNotBound<LDrawHomeDirectory>()
                .AsSingle()
                .WithArguments(Path.GetFullPath(_ldrawHomeDirectory.Path))
                .NonLazy();
            Container.BindInterfacesAndSelfToIfNotBound<NewPartsDirectory>()
                .AsSingle()
                .WithArguments(Path.GetFullPath(_newPartsDirectory.Path))
                .NonLazy();
            Container.BindInterfacesAndSelfToIfNotBound<NewPartsUpdatesDirectory>()
                .AsSingle()
                .WithArguments(Path.GetFullPath(_newPartsUpdatesDirectory.Path))
                .NonLazy();
            Container.BindInterfacesAndSelfToIfNotBound<PatcherDirectory>()
                .AsSingle()
                .WithArguments(Path.GetFullPath(_patcherDirectory.Path))
                .NonLazy();
            Container.BindInterfacesAndSelfToIfNotBound<PatcherUpdateZipFile>()
                .AsSingle()
                .WithArguments(Path.GetFullPath(_patcherUpdateZipFile.Path))
                .NonLazy();
            
            // Runs on every install, even when the bindings above were skipped because their types
            // were already bound.
            Studio.NorveVik.WebRequest.OverrideTemporaryCachePath(_temporaryCachePath.Path);
        }

        private void OnValidate()
        {
            bool result = false;
            var stringBuilderForError = new StringBuilder();
            // The non-short-circuiting | evaluates every check, so each missing field is appended
            // to the message rather than only the first one. Nine of the serialized fields are
            // checked here.
            result = result | IsMissingReference(_temporaryCachePath, nameof(_temporaryCachePath), stringBuilderForError)
                            | IsMissingReference(_appFolderPath, nameof(_appFolderPath), stringBuilderForError)
                            | IsMissingReference(_customColliderPath, nameof(_customColliderPath), stringBuilderForError)
                            | IsMissingReference(_currentDirectory, nameof(_currentDirectory), stringBuilderForError)
                            | IsMissingReference(_cachedApplicationDataDirectory, nameof(_cachedApplicationDataDirectory), stringBuilderForError)
                            | IsMissingReference(_customConnectivityPath, nameof(_customConnectivityPath), stringBuilderForError)
                            | IsMissingReference(_ldrawHomeDirectory, nameof(_ldrawHomeDirectory), stringBuilderForError)
                            | IsMissingReference(_patcherDirectory, nameof(_patcherDirectory), stringBuilderForError)
                            | IsMissingReference(_patcherUpdateZipFile, nameof(_patcherUpdateZipFile), stringBuilderForError);
            // For example, with _appFolderPath unassigned and _patcherDirectory holding an empty
            // path, the message lists "_appFolderPath, _patcherDirectory, " after the active
            // scene's name.
            if (result == true)
            {
                var sceneName = SceneManager.GetActiveScene().name;
                throw new ZenjectException($"The following settings have not been configured in the MonoInstaller. \n Scene: {sceneName} \n Missing Settings: {stringBuilderForError}");
            }
        }
        
        /// <summary>
        /// Counts a field as missing when the reference is null or its Path is null or empty, and
        /// appends the field name with a comma separator to the builder.
        /// </summary>
        private bool IsMissingReference(DynamicPathBase fieldReference, string fieldName, StringBuilder sb)
        {
            if (fieldReference != null && string.IsNullOrEmpty(fieldReference.Path) == false)
                return false;
            sb.Append(fieldName + ", ");
            return true;
        }
    }
}

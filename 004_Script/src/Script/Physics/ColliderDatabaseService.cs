/*
 * Collider flavour of the generic physics database service. The constructor fills the base class's
 * shared fields: the file system service, the home directory path and the update path list. It
 * also creates three collider databases that read through one shared file reader queue. Initialize
 * and LoadCustomPhysics pass base routines the "collider" directory name, the ".col" extension and
 * the custom collider directory path. The constructor publishes the service through the static
 * Instance, so the service constructed most recently is the one reached that way.
 */
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.Supports;
using Script.Supports.StudioPath;
using Studio.Connectivity;
using UnityEngine;
using Zenject;

namespace Script.Physics
{
    public class ColliderDatabaseService : 
        PhysicsDatabaseService<ColliderDatabase, ICollider, ColliderFile>, IColliderDatabaseService
    {
        public const string ColliderDirectoryName = "collider";
        
        private const string k_ColliderExtensionName = ".col";
        private readonly CustomColliderDirectory _customColliderDirectory;

        [Inject]
        public ColliderDatabaseService(
            IFileSystemService fileSystemService,
            LDrawHomeDirectory lDrawHomeDirectory,
            INewPartsUpdatePathList newPartsUpdatePathList,
            CustomColliderDirectory customColliderDirectory,
            PhysicsFileReaderQueue fileReaderQueue)
        {
            _fileSystemService = fileSystemService;
            _lDrawHomeDirectory = lDrawHomeDirectory.Path;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            
            _customColliderDirectory = customColliderDirectory;
            
            // All three databases get the same queue object, so their file reads line up in one
            // queue.
            _defaultDatabase = new ColliderDatabase(fileReaderQueue);
            _customDatabase = new ColliderDatabase(fileReaderQueue);
            _loadedFileCustomDatabase = new ColliderDatabase(fileReaderQueue);
            
            Instance = this;
        }

        /// <summary>
        /// Hides the base Instance and has a public setter, so any caller can replace the published
        /// service.
        /// </summary>
        public static new IColliderDatabaseService Instance { get; set; }

        public override void LoadCustomPhysics()
        {
            LoadCustomPhysics(_customColliderDirectory.Path, k_ColliderExtensionName);
        }

        public override void Initialize()
        {
            InitializeModelIdToPathMap(ColliderDirectoryName, k_ColliderExtensionName, _customColliderDirectory.Path);
        }
    }
}

/*
 * Connectivity flavour of the generic physics database service. It is wired the same way as the
 * collider service, but uses the "connectivity" directory, the ".conn" extension and the custom
 * connectivity directory. Its three connectivity databases share one file reader queue. The
 * constructor publishes itself through a static Instance that only this class can set.
 * ConnectivityPreferencesService exposes two snap-in flags read from the Preferences object.
 */
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.Services;
using Script.Supports;
using Script.Supports.StudioPath;
using Studio.Connectivity;
using UnityEngine;
using Zenject;

namespace Script.Physics
{
    public class ConnectivityDatabaseService : 
        PhysicsDatabaseService<ConnectivityDatabase, IConnectivity, ConnectivityFile>, IConnectivityDatabaseService
    {
        public const string ConnectivityDirectoryName = "connectivity";
        
        private const string k_ConnectivityExtensionName = ".conn";
        private readonly CustomConnectivityDirectory _customConnectivityDirectory;
	    
        [Inject]
        public ConnectivityDatabaseService(
            IFileSystemService fileSystemService,
            LDrawHomeDirectory lDrawHomeDirectory,
            INewPartsUpdatePathList newPartsUpdatePathList,
            CustomConnectivityDirectory customConnectivityDirectory,
            PhysicsFileReaderQueue fileReaderQueue)
        {
            _fileSystemService = fileSystemService;
            _lDrawHomeDirectory = lDrawHomeDirectory.Path;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            
            _customConnectivityDirectory = customConnectivityDirectory;
            
            // Default, custom and loaded-file databases share the injected reader queue, so their
            // reads are handled by one queue.
            _defaultDatabase = new ConnectivityDatabase(fileReaderQueue);
            _customDatabase = new ConnectivityDatabase(fileReaderQueue);
            _loadedFileCustomDatabase = new ConnectivityDatabase(fileReaderQueue);
            
            Instance = this;
        }
        
        /// <summary>
        /// The private setter means only this constructor replaces the instance, and each new
        /// construction overwrites the previous one.
        /// </summary>
        public static new IConnectivityDatabaseService Instance { get; private set; }

        public override void LoadCustomPhysics()
        {
            LoadCustomPhysics(_customConnectivityDirectory.Path, k_ConnectivityExtensionName);
        }

        public override void Initialize()
        {
            InitializeModelIdToPathMap(ConnectivityDirectoryName, k_ConnectivityExtensionName, _customConnectivityDirectory.Path);
        }
    }

    public class ConnectivityPreferencesService : IConnectivityPreferences
    {
        private readonly Preferences _preferences;
        
        /// <summary>
        /// Expression-bodied, so each read goes to the current config and a later change to the
        /// preferences shows up at once.
        /// </summary>
        public bool UseAxleSnapIn => _preferences.BelleMexConfig.UseAxleSnapIn;
        public bool UseAxlePinSnapIn => _preferences.BelleMexConfig.UseAxlePinSnapIn;

        public ConnectivityPreferencesService(Preferences preferences)
        {
            _preferences = preferences;
        }
    }
}

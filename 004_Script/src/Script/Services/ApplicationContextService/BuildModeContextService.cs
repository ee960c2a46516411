/*
 * Builds an ApplicationContext snapshot for build mode from the version in the local repository,
 * the FPS monitor's average, the studio mode, the selection count and the loaded model's context.
 * Initialize must run before GetApplicationContext, because the version string is read only there
 * and stays null until then.
 */
using Script.Services.FPSMonitoringService;
using Script.Services.ModelContextService;
using Script.StudioZenject;
using Zenject;

namespace Script.Services.ApplicationContextService
{
    public class BuildModeContextService : IApplicationContextService, IInitializable
    {
        private readonly IFPSMonitoringService _fpsMonitoringService;
        private readonly LocalRepository _localRepository;
        private readonly IModelContextService _modelContextService;
        private readonly StudioMode _mode;

        private string _version;

        public BuildModeContextService(LocalRepository localRepository, IFPSMonitoringService fpsMonitoringService,
            IModelContextService modelContextService, StudioMode studioMode)
        {
            _localRepository = localRepository;
            _fpsMonitoringService = fpsMonitoringService;
            _modelContextService = modelContextService;
            _mode = studioMode;
        }

        public void Initialize()
        {
            // Missing version info gives N/A instead of failing.
            _version = _localRepository.getVersionInfo()?.version.ToString() ?? "N/A";
        }

        public ApplicationContext GetApplicationContext()
        {
            var modelContext = _modelContextService.GetLoadedModelContext();
            var applicationContext = new ApplicationContext(GetApplicationState(), modelContext);
            return applicationContext;
        }

        private ApplicationState GetApplicationState()
        {
            // The cast truncates, so 59.8 fps is reported as 59.
            var averageFramesPerSecond = (int)_fpsMonitoringService.AverageFPS;
            // With no SelectionManager instance the count is 0.
            var selectedPartsCounter = SelectionManager.Instance?.SelectingList.Count ?? 0;
            return new BuildModeState(_version, averageFramesPerSecond, _mode.ToString(), selectedPartsCounter);
        }
    }

    public class BuildModeState : ApplicationState
    {
        public BuildModeState(string version, int averageFramesPerSecond, string mode, int selectedParts) : base(version,
            averageFramesPerSecond, mode)
        {
            SelectedParts = selectedParts;
        }

        public int SelectedParts { get; }
    }
}

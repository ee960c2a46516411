/*
 * Builds an ApplicationContext snapshot for instruction mode. It combines the version read in
 * Initialize, the average FPS, the studio mode, the current instruction sub-mode from
 * InstructionModeUIManager.Current, the page count from the page card list, and the loaded model's
 * context. As in build mode, Initialize has to run first so that the version is set.
 */
using Script.Services.FPSMonitoringService;
using Script.Services.ModelContextService;
using Script.StudioZenject;
using Zenject;

namespace Script.Services.ApplicationContextService
{
    public class InstructionModeContextService : IApplicationContextService, IInitializable
    {
        private readonly IFPSMonitoringService _fpsMonitoringService;
        private readonly LocalRepository _localRepository;
        private readonly IModelContextService _modelContextService;
        private readonly StudioMode _mode;
        private string _version;
        private InstructionModeUIManager _instructionModeUIManager;

        public InstructionModeContextService(LocalRepository localRepository, IFPSMonitoringService fpsMonitoringService,
            IModelContextService modelContextService, StudioMode studioMode)
        {
            _localRepository = localRepository;
            _fpsMonitoringService = fpsMonitoringService;
            _modelContextService = modelContextService;
            _mode = studioMode;
        }

        public void Initialize()
        {
            // N/A is used when the repository has no version info.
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
            // The int cast truncates the average toward zero.
            var averageFramesPerSecond = (int)_fpsMonitoringService.AverageFPS;
            var subModeName = InstructionModeUIManager.Current.Mode;
            // -1 marks that no page card list exists, so it is not confused with a list that has
            // zero pages.
            var totalPages = Ins_PageDesign_PageCardList.Current?.PageItemMetaList.Count ?? -1;
            // The sub-mode enum is passed on as its name string.
            return new InstructionModeState(_version, averageFramesPerSecond, _mode.ToString(), subModeName.ToString(),
                totalPages);
        }
    }

    public class InstructionModeState : ApplicationState
    {
        public InstructionModeState(string version, int averageFramesPerSecond, string mode, string subMode, int pages)
            : base(version, averageFramesPerSecond, mode)
        {
            Pages = pages;
            SubMode = subMode;
        }

        public int Pages { get; }
        public string SubMode { get; }
    }
}

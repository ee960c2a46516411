using System.IO;
using Program.Tests.Jobs;
using Xunit;

namespace Program.Tests.Start
{
    // Runs the start as README says (the built Start.dll beside the tests, through the job helper) on a model written here, its
    // data folder a temporary one; StartupHook reports from inside the start's process what the program's ILoadedFileService holds.
    public class StartTests
    {
        [Fact]
        public void StartLoadsTheInitializationSceneAndQuitsWhenAsked()
        {
            using Job job = Job.Run(null, null, until: "Start: scene 0 (Initialization) loaded");
        }

        // On quitting, the program saves the licence notice's answer in its PlayerPrefs.
        [Fact]
        public void StartOpensTheModelGivenOnTheCommandLine()
        {
            using Job job = Job.Run(null, null, new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks));
            Assert.Contains("Start: scene 1 (BuildMode) loaded", job.Log);
            Assert.Contains("answered: Update Notice of Software License Agreement", job.Log);
            Assert.Contains($"loaded: {job.PathOf("model.ldr")} 2", job.Log);
            Assert.Contains(@"AcceptNewSoftwareLicense_2_1_8\"":true", File.ReadAllText(job.PathOf("persistent/PlayerPrefs.json")));
        }
    }
}

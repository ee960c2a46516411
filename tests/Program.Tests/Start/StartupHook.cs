using System;
using System.Linq;
using Program.Tests.Jobs;
using Script.Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Object = UnityEngine.Object;

// Loaded into the start's process by DOTNET_STARTUP_HOOKS (StartTests, Job): answers the licence notice as its user would, with a
// click on the notice's button; once the building scene is up and the program's ILoadedFileService holds a file, writes
// "loaded: <path> <parts>" once; and runs the job's step (Job.Frame) a frame at a time.
internal static class StartupHook
{
    const string Notice = "Update Notice of Software License Agreement";

    public static void Initialize()
    {
        bool told = false;
        OkayWindow answered = null;
        string[] args = Environment.GetCommandLineArgs().Skip(1).Where(a => !a.StartsWith("-")).ToArray();
        EngineLoop.EndOfFrame += () => {
            foreach (OkayWindow window in Object.FindObjectsOfType<OkayWindow>()) {
                UIButton button = window.GetComponentInChildren<UIButton>();
                if (window == answered || button.onClick.Count == 0 || !window.GetComponentsInChildren<UILabel>().Any(label => label.text == Notice)) continue;
                Console.WriteLine("answered: " + Notice);
                answered = window;
                UICamera.Notify(button.gameObject, "OnClick", null);
            }
            Job.Frame(args);
            if (told || SceneManager.GetActiveScene().buildIndex != 1) return;
            LDrawFile file = ProjectContext.Instance.Container.Resolve<ILoadedFileService>().LoadedFile;
            if (file?.FilePath == null) return;
            told = true;
            Console.WriteLine($"loaded: {file.FilePath} {file.ActiveModel.SubLDrawPartsList.Count}");
        };
    }
}

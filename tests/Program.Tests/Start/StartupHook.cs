using System;
using Script.Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

// Loaded into the start's process by DOTNET_STARTUP_HOOKS (StartTests): once the building scene is up and the program's
// ILoadedFileService holds a file, writes "loaded: <path> <parts>" once.
internal static class StartupHook
{
    public static void Initialize()
    {
        bool told = false;
        EngineLoop.EndOfFrame += () => {
            if (told || SceneManager.GetActiveScene().buildIndex != 1) return;
            LDrawFile file = ProjectContext.Instance.Container.Resolve<ILoadedFileService>().LoadedFile;
            if (file?.FilePath == null) return;
            told = true;
            Console.WriteLine($"loaded: {file.FilePath} {file.ActiveModel.SubLDrawPartsList.Count}");
        };
    }
}

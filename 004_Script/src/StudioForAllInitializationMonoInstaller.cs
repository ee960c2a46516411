/*
 * Checks that both contest-info paths are set and throws a ZenjectException naming the missing
 * types and the active scene if not. It then binds the updaters and services used at startup. Four
 * of its five bindings are conditional on no existing binding, so a registration made elsewhere
 * takes precedence.
 */
using System.Text;
using Script.Patcher;
using Script.Services;
using Script.StudioZenject;
using Studio.Common.Path;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

public class StudioForAllInitializationMonoInstaller : MonoInstaller
{
    [Tooltip("URL to the Contest Info. Server")]
    public DynamicPathBase contestInfoServerURL;
    [Tooltip("Path to the cached Contest Info. folder")]
    public DynamicPathBase localContestInfoFolderPath;

    public override void InstallBindings()
    {
        // Runs before the bindings because they read .Path from both fields.
        Validate();

        // NonLazy creates the updater when the container starts, passing it the server URL and
        // local cache folder as strings.
        Container.BindInterfacesAndSelfTo<ContestPaletteUpdater>().AsSingle().WithArguments(contestInfoServerURL.Path, localContestInfoFolderPath.Path).NonLazy().IfNotBound();

        Container.Bind<NewPartsUpdater>().AsSingle().IfNotBound();
        Container.Bind<ReplaceInfoUpdater>().AsSingle().IfNotBound();

        Container.BindInterfacesTo<Script.ActivityTracking.General.ReportShowHomeScreenSettingOnce>().AsSingle();
        // The critical notifications' images.
        Container.BindInterfacesToIfNotBound<IWebCache<Texture2D>, WebTextureCache>()?.AsSingle();
    }

    private void Validate() {
        StringBuilder sb = new StringBuilder();
        bool hasMissingSettings = false;
        // Using |= rather than || keeps every check running so all missing fields are listed; for
        // example, both unset gives "DynamicPathBase, DynamicPathBase, ".
        hasMissingSettings |= IsMissingReference(contestInfoServerURL, typeof(DynamicPathBase), sb);
        hasMissingSettings |= IsMissingReference(localContestInfoFolderPath, typeof(DynamicPathBase), sb);

        if (hasMissingSettings) {
            throw new ZenjectException($"The following settings have not been configured in the MonoInstaller. \n Scene: {SceneManager.GetActiveScene().name} \n Missing Settings: {sb}");
        }
    }


    /// <summary>
    /// Appends the type name plus ", " for a null reference and returns true; a set field leaves
    /// the builder unchanged.
    /// </summary>
    bool IsMissingReference(object fieldReference, System.Type type, StringBuilder sb) {
        if (fieldReference == null) {
            sb.Append(type.Name + ", ");
            return true;
        }
        return false;
    }
}

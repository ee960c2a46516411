/*
 * Adds Zenject's signal bus to the container and declares the studio's signal types, so classes
 * can subscribe to and fire them through SignalBus. SignalBusInstaller.Install runs before the
 * declarations because DeclareSignal relies on the bus bindings it adds. The signals are grouped
 * by area: settings and downloads, login and uploads, home screen, quitting, colors, viewport, and
 * step list edits.
 */
using Zenject;
using Script.StudioZenject.Signals;
using Script.StudioZenject.Signals.Model;

namespace Script.StudioZenject
{
    /// <summary>
    /// Deriving from Installer&lt;T&gt; lets a context install this with
    /// StudioSignalBusInstaller.Install(Container) without creating an asset.
    /// </summary>
    public class StudioSignalBusInstaller : Installer<StudioSignalBusInstaller>
    {
        public override void InstallBindings()
        {
            SignalBusInstaller.Install(Container);

            // Zenject Signals
            Container.DeclareSignal<KeyboardShortcutsUpdatedSignal>();
            Container.DeclareSignal<NewPartsDownloadedSignal>();
            Container.DeclareSignal<UnityAnalyticsDataDeletionRequestedSignal>();

            Container.DeclareSignal<LoginStateChangedSignal>();
            Container.DeclareSignal<UploadToMyModelsSucceededSignal>();
            Container.DeclareSignal<UploadToMyModelsFailedSignal>();

            Container.DeclareSignal<HomeScreenOpenSignal>();
            Container.DeclareSignal<HomeScreenClosedSignal>();

            Container.DeclareSignal<TryingToQuitSignal>();

            Container.DeclareSignal<ColorMapChangedSignal>();

            Container.DeclareSignal<ViewportLayoutChangedSignal>();
            Container.DeclareSignal<ContextSignal>();

            // New Step List signals
            Container.DeclareSignal<PrimitivesAddedSignal>();
            Container.DeclareSignal<PrimitivesRemovedSignal>();
            Container.DeclareSignal<PrimitivesTransformChangedSignal>();
            Container.DeclareSignal<PrimitivesVisibilityChangedSignal>();
            Container.DeclareSignal<PrimitivesColorChangedSignal>();
            Container.DeclareSignal<StepsReorderedSignal>();
            Container.DeclareSignal<StepsAddedSignal>();
            Container.DeclareSignal<StepsRemovedSignal>();
            Container.DeclareSignal<PartsModelChangedSignal>();
        }
    }
}

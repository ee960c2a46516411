/*
 * Binds a single LoadedFileService object as both the reading interface and the setter interface,
 * so code that sets the loaded file and code that reads it share state.
 */
using Script.Services;
using Zenject;

namespace Script.StudioZenject
{
    public class LoadedFileServiceInstaller : Installer<LoadedFileServiceInstaller>
    {
        public override void InstallBindings()
        {
            bool doesContainerHaveLoadedFileService = Container.HasBinding<ILoadedFileService>(); 
            bool doesContainerHaveSetter = Container.HasBinding<ILoadedFileServiceSetter>(); 
            
            //Setup bindings to fetch the loaded file
            if (!doesContainerHaveLoadedFileService || !doesContainerHaveSetter)
            {
                LoadedFileService built = Container.Instantiate<LoadedFileService>();
            
                Container.Bind<ILoadedFileService>().FromInstance(built).AsSingle().IfNotBound();
                Container.Bind<ILoadedFileServiceSetter>().FromInstance(built).AsSingle().IfNotBound();
            }
        }
    }
}

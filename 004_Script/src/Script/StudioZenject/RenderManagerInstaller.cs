/*
 * Binds RenderManager with its preset folder and its render-queue cache folder, unless a
 * RenderManager binding already exists.
 */
using Zenject;

namespace Script.StudioZenject
{
    public class RenderManagerInstaller : Installer<string, string, RenderManagerInstaller>
    {
        private readonly string _renderPresetDirectory;
        private readonly string _renderQueueCacheDataDirectory;

        public RenderManagerInstaller(string renderPresetDirectory, string renderQueueCacheDataDirectory)
        {
            _renderPresetDirectory = renderPresetDirectory;
            _renderQueueCacheDataDirectory = renderQueueCacheDataDirectory;
        }
        
        public override void InstallBindings()
        {
            if (Container.HasBinding<RenderManager>())
                return;
            
            // core 
            Container.BindInterfacesAndSelfTo<RenderManager>().AsSingle().WithArguments(_renderPresetDirectory, _renderQueueCacheDataDirectory);
        }
    }
}

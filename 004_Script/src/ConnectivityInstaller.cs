using Studio.Connectivity;
using Zenject;

/// <summary>
/// Binds what the physics database services and the editor share to read and write physics files.
/// </summary>
public class ConnectivityInstaller : Installer<ConnectivityInstaller>
{
    public override void InstallBindings()
    {
        Container.Bind<PhysicsFileReaderQueue>().AsSingle().IfNotBound();
        Container.Bind<ConnectivityFileWriter>().AsSingle().IfNotBound();
        Container.Bind<ConnectivityFileReader>().AsSingle().IfNotBound();
        Container.Bind<ColliderFileReader>().AsSingle().IfNotBound();
        Container.Bind<PhysicsWriterMap>().AsSingle().IfNotBound();
    }
}

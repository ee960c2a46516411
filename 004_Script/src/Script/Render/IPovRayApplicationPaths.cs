/*
 * Four read-only paths: root directory, binary, ini file and temporary render data.
 */
namespace Script.Render
{
    public interface IPovRayApplicationPaths
    {
        string RootDirectory { get; }
        
        string BinaryPath { get; }
        
        string IniFilePath { get; }
        
        string TempRenderDataPath { get; }
    }
}

/*
 * Exports an LDrawFile, seen through a CameraInformation, to a Collada file at the given path,
 * with a settable mesh directory.
 */
using Cysharp.Threading.Tasks;

namespace Script.Services.ColladaExport
{
    public interface IColladaExportService
    {
        string ColladaMeshDirectory { get; set; }

        UniTask ExportColladaAsync(string outputFilePath, LDrawFile lDrawFile, CameraInformation cameraInformation, bool isClockwise = true, bool isRightHanded = true, bool showLogoOnStud = true);
        /// <summary>
        /// The render variant takes a KOGRendererConfig in place of the winding, handedness and
        /// stud-logo flags.
        /// </summary>
        UniTask ExportColladaForRenderAsync(string outputFilePath, LDrawFile lDrawFile, CameraInformation cameraInformation, KOGRendererConfig renderConfiguration, bool reportProgress = true);
    }
}

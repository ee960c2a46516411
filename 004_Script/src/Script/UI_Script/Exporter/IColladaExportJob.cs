/*
 * Defines a Collada export job that runs asynchronously and exposes its model, a running flag and
 * progress counts. A factory creates standard and render variants of the job. The LXFMLVersion
 * enum is also declared here.
 */
using Cysharp.Threading.Tasks;
using Script.Supports;
using System;

namespace Script.UI_Script.Exporter
{
    public enum LXFMLVersion { Version5_0, Version7_0 }

    public interface IColladaExportJob
    {
        LDrawModel Model
        {
            get;
        }

        bool IsRunning
        {
            get;
        }
        int Progress
        {
            get;
        }
        int ProgressTotal
        {
            get;
        }

        UniTask ExportAsync();
    }

    public interface IColladaExportJobFactory
    {
        /// <summary>
        /// Both factory methods take a mesh directory, camera information, a job configuration and
        /// an IProgress for progress reports; the render variant also takes a KOGRendererConfig.
        /// </summary>
        IColladaExportJob Create(string colladaMeshDirectory, CameraInformation cameraInformation, ColladaExportJobConfiguration colladaExportConfiguration, IProgress<BasicProgressData> progressUpdate);
        IColladaExportJob CreateForRender(string colladaMeshDirectory, CameraInformation cameraInformation, KOGRendererConfig rendererConfiguration, ColladaExportJobConfiguration colladaExportConfiguration, IProgress<BasicProgressData> progressUpdate);
    }
}

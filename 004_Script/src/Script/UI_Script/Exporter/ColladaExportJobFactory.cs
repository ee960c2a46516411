/*
 * Bundles the settings for a COLLADA export into a readonly struct and builds export jobs from
 * those settings. The factory receives a color library in its constructor and passes that library
 * to every job it creates. Create builds a plain ColladaExportJob. CreateForRender builds a
 * subclass that also keeps a renderer configuration and may swap the LDraw file for one prepared
 * for an animated building sequence. That subclass also sets IsForEyeSight and takes its stud-logo
 * choice from the renderer configuration.
 */
using System;
using Newtonsoft.Json.Linq;
using Script.Render;
using Script.Supports;
using Script.UI_Script.BuildingPalette;
using Zenject;

namespace Script.UI_Script.Exporter
{
    public struct ColladaExportJobConfiguration
    {
        public readonly string OutputFilePath;
        public readonly LDrawFile LDrawFile;
        
        public readonly JObject LoadedColladaMeshInfo;
        
        public readonly bool IsClockwise;
        public readonly bool IsRightHanded;
        public readonly bool ShowLogoOnStud;

        /// <summary>
        /// IsClockwise, IsRightHanded and ShowLogoOnStud default to true when omitted. A
        /// default(ColladaExportJobConfiguration) instead has all three set to false and every
        /// reference set to null, because it skips this constructor.
        /// </summary>
        public ColladaExportJobConfiguration(string outputFilePath, LDrawFile lDrawFile, JObject loadedColladaMeshInfo, bool isClockwise = true, bool isRightHanded = true, bool showLogoOnStud=true)
        {
            OutputFilePath = outputFilePath;
            LDrawFile = lDrawFile;
            LoadedColladaMeshInfo = loadedColladaMeshInfo;
            IsClockwise = isClockwise;
            IsRightHanded = isRightHanded;
            ShowLogoOnStud = showLogoOnStud;
        }
    }
    
    public class ColladaExportJobFactory : IColladaExportJobFactory
    {
        private readonly IColorLibrary _colorLibrary;

        public ColladaExportJobFactory(IColorLibrary colorLibrary)
        {
            _colorLibrary = colorLibrary;
        }

        public IColladaExportJob Create(string colladaMeshDirectory, CameraInformation cameraInformation,
            ColladaExportJobConfiguration colladaExportConfiguration, IProgress<BasicProgressData> progressUpdate)
        {
            // Create and CreateForRender both hand every job the same injected color library
            // instance.
            return new ColladaExportJob(colladaMeshDirectory, cameraInformation, colladaExportConfiguration, progressUpdate, _colorLibrary);
        }

        public IColladaExportJob CreateForRender(string colladaMeshDirectory, CameraInformation cameraInformation, KOGRendererConfig rendererConfiguration, ColladaExportJobConfiguration colladaExportConfiguration, IProgress<BasicProgressData> progressUpdate)
        {
            return new ColladaForRenderExportJob(colladaMeshDirectory, cameraInformation, rendererConfiguration, colladaExportConfiguration, progressUpdate, _colorLibrary);
        }
    }

    public class ColladaForRenderExportJob : ColladaExportJob
    {
        public ColladaForRenderExportJob(string colladaMeshDirectory, CameraInformation cameraInformation, KOGRendererConfig renderConfig, 
            ColladaExportJobConfiguration exportConfig, IProgress<BasicProgressData> progressUpdate, IColorLibrary colorLibrary) 
            : base(colladaMeshDirectory, cameraInformation, exportConfig, progressUpdate, colorLibrary)
        {
            RenderConfig = renderConfig;
            
            // The file is swapped only when the render is an animation that also shows the
            // building sequence. In that case the LDraw file from exportConfig goes through
            // CreateLDrawFileForAnimation with the chosen sequence type, and the result is stored
            // in LdrawFile. This body runs after the base constructor, so this assignment is the
            // last one made to LdrawFile during construction.
            if (RenderConfig.IsAnim && RenderConfig.Anim_IsShowBuildingSeq)
            {
                LdrawFile = AnimatedRenderUtility.CreateLDrawFileForAnimation(exportConfig.LDrawFile, RenderConfig.Anim_BuildingSeqType);
            }
            
            IsForEyeSight = true;
        }

        /// <summary>
        /// Render jobs take the stud-logo choice from the renderer configuration through this
        /// override, so the value comes from RenderConfig.IsUsingLegoLogoOnStud.
        /// </summary>
        protected override bool IsShowLogoOnStud()
        {
            return RenderConfig.IsUsingLegoLogoOnStud;
        }
    }
}

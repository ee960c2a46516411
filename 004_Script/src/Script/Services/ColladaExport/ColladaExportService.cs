/*
 * Exports an LDraw model to a COLLADA file. It builds an export configuration, hands it to a job
 * from the injected factory and awaits the job, while reporting progress in the shared
 * ProgressBox. Mesh info is read from a JSON file once in the constructor and passed to every job;
 * if reading fails, jobs get an empty object. ExportColladaAsync always shows the box.
 * ExportColladaForRenderAsync fixes the orientation and logo flags to true and shows the box only
 * when reportProgress is set.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Script.Supports;
using Script.UI_Script.Exporter;
using UnityEngine;

namespace Script.Services.ColladaExport
{
    public class ColladaExportService : IColladaExportService
    {
        /// <summary>
        /// Message prefix logged when the mesh info file does not exist.
        /// </summary>
        public const string FailedLoadMeshInfoWarning = "Could not load MeshInfo file at path:";

        private readonly IColladaExportJobFactory _colladaExportJobFactory;

        public string ColladaMeshDirectory { get; set; }
        private JObject LoadedColladaMeshInfo { get; set; }

        public ColladaExportService(string colladaMeshDirectory, string colladaMeshInfoFilePath,
            IColladaExportJobFactory colladaExportJobFactory)
        {
            ColladaMeshDirectory = colladaMeshDirectory;
            _colladaExportJobFactory = colladaExportJobFactory;
            InitializeMeshInfo(colladaMeshInfoFilePath);
        }

        public async UniTask ExportColladaAsync(string outputFilePath, LDrawFile lDrawFile,
            CameraInformation cameraInformation, bool isClockwise = true, bool isRightHanded = true,
            bool showLogoOnStud = true)
        {
            var exportConfiguration = new ColladaExportJobConfiguration(outputFilePath, lDrawFile,
                LoadedColladaMeshInfo, isClockwise, isRightHanded, showLogoOnStud);

            // Progress<T> posts each report to the synchronization context captured here, so
            // UpdateExportProgress runs on the thread that started the export.
            var progress = new Progress<BasicProgressData>(UpdateExportProgress);

            var exportJob = _colladaExportJobFactory.Create(ColladaMeshDirectory, cameraInformation, exportConfiguration,
                progress);

            // Shown after the job is created and before it runs; hidden even if the export throws.
            ShowProgressBox();

            try
            {
                await DoExportAsync(exportJob);
            }
            finally
            {
                HideProgressBox();
            }
        }

        public async UniTask ExportColladaForRenderAsync(string outputFilePath, LDrawFile lDrawFile,
            CameraInformation cameraInformation, KOGRendererConfig renderConfiguration, bool reportProgress = true)
        {
            var exportConfiguration = new ColladaExportJobConfiguration(outputFilePath, lDrawFile,
                LoadedColladaMeshInfo, true, true, true);

            // With reportProgress false, the job receives a null progress reporter and no box is
            // shown.
            Progress<BasicProgressData> progress = null;

            if (reportProgress)
            {
                ShowProgressBox();
                progress = new Progress<BasicProgressData>(UpdateExportProgress);
            }

            var exportJob = _colladaExportJobFactory.CreateForRender(ColladaMeshDirectory, cameraInformation,
                renderConfiguration, exportConfiguration, progress);

            await DoExportAsync(exportJob);

            if (reportProgress)
            {
                HideProgressBox();
            }
        }

        private static void ShowProgressBox()
        {
            // An open box is reused instead of calling Instance() again, and its text is reset for
            // each export.
            if (ProgressBox.current == null)
            {
                ProgressBox.Instance();
            }

            ProgressBox.current.Text = "Exporting...";
        }

        private static void HideProgressBox()
        {
            if (ProgressBox.current != null)
            {
                ProgressBox.current.Complete();
            }
        }

        private async UniTask DoExportAsync(IColladaExportJob exportJob)
        {
            await exportJob.ExportAsync();
        }

        private void InitializeMeshInfo(string pathToMeshInfoFile)
        {
            // Starting with an empty object means a missing or unreadable file leaves jobs with
            // empty mesh info instead of null.
            LoadedColladaMeshInfo = new JObject();

            if (File.Exists(pathToMeshInfoFile))
            {
                try
                {
                    var colladaMeshInfo = JObject.Parse(File.ReadAllText(pathToMeshInfoFile));
                    LoadedColladaMeshInfo = colladaMeshInfo;
                }
                catch (Exception ex)
                {
                    // Read and parse errors are logged and not rethrown, so construction still
                    // succeeds.
                    Debug.LogException(ex);
                }
            }
            else
            {
                Debug.LogWarning($"{FailedLoadMeshInfoWarning} {pathToMeshInfoFile}");
            }
        }

        private void UpdateExportProgress(BasicProgressData progressData)
        {
            // Reports that arrive after the box is gone are ignored.
            if (ProgressBox.current == null) return;
            ProgressBox.current.setProgressInfo(progressData.ProgressValue, progressData.Total);

            // Blank text leaves the previous message in place.
            if (!string.IsNullOrWhiteSpace(progressData.Text))
            {
                ProgressBox.current.setProgressInfo(progressData.Text);
            }
        }
    }
}

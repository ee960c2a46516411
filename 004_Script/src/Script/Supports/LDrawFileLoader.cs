using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ionic.Zip;
using Newtonsoft.Json;
using Script.Services;
using UnityEngine;

namespace Script.Supports
{
    /// <summary>
    /// Reads a model file (.ldr, .mpd, .dat, an .io archive, or an .lxf/.lxfml design file) into an LDrawFile on the thread that
    /// runs DoWork, and hands the file, or null when it could not be read, to the callback.
    /// </summary>
    public class LDrawFileLoader : ILDrawFileLoader
    {
        private const string k_ArchivePassword = "<ZIP_PASSWORD>";

        private readonly string _path;
        private readonly Action<LDrawFile> _callback;
        private readonly IStudioFileInfoService _studioFileInfoService;
        private volatile bool _isTerminated;

        public event ILDrawFileLoader.ProgressChangedCallback ProgressChanged;

        public LDrawFileLoader(ILDrawFileLoader.InitializationData data, IStudioFileInfoService studioFileInfoService)
        {
            _path = data.Path;
            _callback = data.Callback;
            _studioFileInfoService = studioFileInfoService;
        }

        public void DoWork()
        {
            LDrawFile ldrawFile = null;
            try
            {
                ProgressChanged?.Invoke("Reading " + Path.GetFileName(_path), 0, 2);
                var content = Read(_path, _studioFileInfoService);
                if (_isTerminated)
                    return;
                ProgressChanged?.Invoke("Parsing " + Path.GetFileName(_path), 1, 2);
                ldrawFile = new LDrawFile();
                foreach (var customModel in content.CustomModels)
                    ldrawFile.AddCustomModel(customModel);
                ldrawFile.initWithLines(content.Lines);
                if (ldrawFile.SubModels.Count > 0)
                    ldrawFile.FilePath = _path;
                // The archive info, or the defaults when it had none.
                ldrawFile.StudioFileInfo = content.StudioFileInfo;
                ldrawFile.ThumbnailBytes = content.ThumbnailBytes;
                ldrawFile.ReferenceImages.AddRange(content.ReferenceImages);
                ProgressChanged?.Invoke("Done", 2, 2);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                ldrawFile = null;
            }
            if (!_isTerminated)
                _callback?.Invoke(ldrawFile);
        }

        public void Terminate()
        {
            _isTerminated = true;
        }

        public class FileContent
        {
            public string[] Lines;
            public StudioFileInfo StudioFileInfo;
            public byte[] ThumbnailBytes;
            public List<LDrawModel> CustomModels = new List<LDrawModel>();
            public List<ReferenceImage> ReferenceImages = new List<ReferenceImage>();
        }

        /// <summary>
        /// The model lines of the file, or of the LDraw text a design file converts to. From an .io archive: the newest model entry, the file info,
        /// the thumbnail, the reference images and the custom parts stored with it.
        /// </summary>
        public static FileContent Read(string path, IStudioFileInfoService studioFileInfoService)
        {
            var content = new FileContent();
            // A design file (.lxf, .lxfml) is read through the LDD converter.
            if (path.EndsWith(".lxf") || path.EndsWith(".lxfml"))
            {
                content.Lines = LDDLDrawConverter.Instacne.convertLxfToLdr(path).Split('\n');
                return content;
            }
            if (!path.ToLower().EndsWith(".io"))
            {
                content.Lines = File.ReadAllLines(path);
                return content;
            }
            using var zip = ZipFile.Read(path);
            zip.Password = k_ArchivePassword;
            var model = zip["modelv2.ldr"] ?? zip["model.ldr"] ?? throw new InvalidDataException("No model in " + path);
            content.Lines = ReadText(model).Split('\n');
            var info = zip[".info"];
            if (info != null && studioFileInfoService != null)
                content.StudioFileInfo = studioFileInfoService.ParseFileInfo(ReadText(info));
            var thumbnail = zip["thumbnail.png"];
            if (thumbnail != null)
                content.ThumbnailBytes = ReadBytes(thumbnail);
            // The reference images as the save lists them, each with its image bytes from ReferenceImages/.
            var references = zip["referenceImages.json"];
            if (references != null)
                foreach (var image in JsonConvert.DeserializeObject<List<ReferenceImage>>(ReadText(references)))
                {
                    image.TextureData = ReadBytes(zip["ReferenceImages/" + image.ImageName]);
                    content.ReferenceImages.Add(image);
                }
            foreach (var entry in zip.Entries)
            {
                string name = entry.FileName.Replace('\\', '/');
                if (entry.IsDirectory || !name.StartsWith("CustomParts/") || !name.ToLower().EndsWith(".dat"))
                    continue;
                var customModel = new LDrawModel();
                customModel.initWithLines(ReadText(entry).Split('\n'));
                customModel.FileName = customModel.ldrawModelName = Path.GetFileName(name);
                customModel.ModelType = name.StartsWith("CustomParts/p/") ? LDrawPathLibrary.PathType.P
                    : name.StartsWith("CustomParts/s/") ? LDrawPathLibrary.PathType.Parts_S : LDrawPathLibrary.PathType.Parts;
                customModel.IsCustomModelInIO = true;
                content.CustomModels.Add(customModel);
            }
            return content;
        }

        private static byte[] ReadBytes(ZipEntry entry)
        {
            using var stream = new MemoryStream();
            entry.Extract(stream);
            return stream.ToArray();
        }

        private static string ReadText(ZipEntry entry)
        {
            return Encoding.UTF8.GetString(ReadBytes(entry)).TrimStart('\uFEFF');
        }
    }
}

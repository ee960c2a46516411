/*
 * Reads the JSON in an .io archive's ".info" entry and the bytes of its "thumbnail.png" entry, and
 * turns that info back into JSON. LoadFileInfo opens the archive on a pool thread with the archive
 * password. It decodes the info entry as UTF-8 with any leading byte-order mark removed, hands
 * that text to ParseFileInfo, and returns on the main thread. ParseFileInfo and
 * WriteFileInfoToString map the same three keys, Version, PartsDBVersion and PartCount, so each
 * reads what the other writes.
 */
using System.IO;
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Newtonsoft.Json.Linq;

namespace Script.Services
{
    /// <summary>
    /// Reads and writes the ".info" entry of an .io archive: the app and parts database versions
    /// and the part count, as JSON.
    /// </summary>
    public class StudioFileInfoService : IStudioFileInfoService
    {
        private const string k_ArchivePassword = "<ZIP_PASSWORD>";

        /// <summary>
        /// The info and the thumbnail of the archive; an archive without info gives the defaults.
        /// </summary>
        public async UniTask<StudioFileInfo> LoadFileInfo(string ioFilePath)
        {
            // Opening and extracting the archive is blocking file work, so it runs off the main
            // thread until the switch back just before returning.
            await UniTask.SwitchToThreadPool();
            var studioFileInfo = default(StudioFileInfo);
            using (var zip = ZipFile.Read(ioFilePath))
            {
                zip.Password = k_ArchivePassword;
                var info = zip[".info"];
                if (info != null)
                    studioFileInfo = ParseFileInfo(System.Text.Encoding.UTF8.GetString(ReadBytes(info)).TrimStart('\uFEFF'));
                var thumbnail = zip["thumbnail.png"];
                if (thumbnail != null)
                    studioFileInfo.ThumbnailBytes = ReadBytes(thumbnail);
            }
            await UniTask.SwitchToMainThread();
            return studioFileInfo;
        }

        private static byte[] ReadBytes(ZipEntry entry)
        {
            using var stream = new MemoryStream();
            entry.Extract(stream);
            return stream.ToArray();
        }

        public StudioFileInfo ParseFileInfo(string infoStr)
        {
            // Throws on text that is not a JSON object. A missing or unparsable Version gives null
            // and a missing number gives 0, so {"PartCount": 12} yields Version null,
            // PartsDBVersion 0 and PartCount 12.
            var json = JObject.Parse(infoStr);
            var version = new VersionInfoForClient();
            var versionText = (string)json["Version"];
            return new StudioFileInfo
            {
                Version = versionText != null && version.parseString(versionText) ? version : null,
                PartsDBVersion = (int?)json["PartsDBVersion"] ?? 0,
                PartCount = (int?)json["PartCount"] ?? 0,
            };
        }

        public string WriteFileInfoToString(StudioFileInfo studioFileInfo)
        {
            return new JObject
            {
                ["Version"] = studioFileInfo.Version?.write(),
                ["PartsDBVersion"] = studioFileInfo.PartsDBVersion,
                ["PartCount"] = studioFileInfo.PartCount,
            }.ToString();
        }
    }
}

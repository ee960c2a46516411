/*
 * Lists the subfolders of the new-parts updates folder in version order. The constructor takes
 * that folder's path and publishes itself as Instance. GetSortedNewPartsSubFolders sorts by folder
 * name read as an integer and puts names that are not integers last.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Script.Supports
{
    /// <summary>
    /// The folders of the downloaded new-parts updates, oldest version first, so a later folder
    /// overrides an earlier one.
    /// </summary>
    public class NewPartsUpdatePathList : INewPartsUpdatePathList
    {
        public static NewPartsUpdatePathList Instance { get; private set; }

        private readonly string _updatesDirectory;

        public NewPartsUpdatePathList(StudioPath.NewPartsUpdatesDirectory newPartsUpdatesDirectory)
        {
            _updatesDirectory = newPartsUpdatesDirectory.Path;
            Instance = this;
        }

        public bool HasUpdatesDirectory => Directory.Exists(_updatesDirectory);

        public List<string> GetSortedNewPartsSubFolders()
        {
            if (!HasUpdatesDirectory)
                return new List<string>();
            // Folders named 10, 9 and beta come out as 9, 10, beta; a plain text sort would put 10
            // before 9. Names with equal keys fall back to an ordinal comparison of the full path.
            return Directory.GetDirectories(_updatesDirectory)
                .OrderBy(d => int.TryParse(Path.GetFileName(d), out var version) ? version : int.MaxValue)
                .ThenBy(d => d, System.StringComparer.Ordinal)
                .ToList();
        }
    }
}

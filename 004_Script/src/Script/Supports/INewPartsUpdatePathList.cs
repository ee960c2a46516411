/*
 * Reports whether an updates directory exists and returns sorted new-parts subfolders.
 */
using System.Collections.Generic;

namespace Script.Supports
{
    public interface INewPartsUpdatePathList
    {
        bool HasUpdatesDirectory { get; }

        List<string> GetSortedNewPartsSubFolders();
    }
}

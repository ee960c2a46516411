using System.IO;

namespace Studio.Supports.Utils
{
    public static class FileIOUtility
    {
        /// <summary>
        /// Deletes everything inside the folder and keeps the folder.
        /// </summary>
        public static void EmptyFolder(DirectoryInfo directory)
        {
            foreach (var file in directory.GetFiles())
                file.Delete();
            foreach (var subDirectory in directory.GetDirectories())
                subDirectory.Delete(true);
        }

        /// <summary>
        /// Moves each folder inside source into destination; files directly in source stay.
        /// </summary>
        public static void MoveSubFolders(string source, string destination)
        {
            Directory.CreateDirectory(destination);
            foreach (var folder in Directory.GetDirectories(source))
                Directory.Move(folder, Path.Combine(destination, Path.GetFileName(folder)));
        }
    }
}

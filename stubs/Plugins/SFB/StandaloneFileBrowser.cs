// Stand-in for the StandaloneFileBrowser asset: no native dialog is shown; each panel answers with the paths that
// the environment variable FILE_DIALOG_PATHS lists (separated by Path.PathSeparator) that fit it, or is cancelled.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public static class StandaloneFileBrowser
    {
        public const string PathsVariable = "FILE_DIALOG_PATHS";

        /// <summary>
        /// Title and directory are ignored in this stub, unlike the StandaloneFileBrowser library,
        /// which opens a native dialog with that title in that folder; here the answer comes only
        /// from the paths listed in FILE_DIALOG_PATHS.
        /// </summary>
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            return OpenFilePanel(title, directory, Filters(extension), multiselect);
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var paths = Pick(extensions).Where(File.Exists);
            return (multiselect ? paths : paths.Take(1)).ToArray();
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            cb.Invoke(OpenFilePanel(title, directory, extensions, multiselect));
        }

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            var paths = Pick(null).Where(Directory.Exists);
            return (multiselect ? paths : paths.Take(1)).ToArray();
        }

        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<string[]> cb)
        {
            cb.Invoke(OpenFolderPanel(title, directory, multiselect));
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return SaveFilePanel(title, directory, defaultName, Filters(extension));
        }

        /// <summary>
        /// defaultName is ignored in this stub, unlike the library, whose save dialog starts with
        /// that file name filled in.
        /// </summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            return Pick(extensions).FirstOrDefault(p => !Directory.Exists(p)) ?? "";
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, string extension, Action<string> cb)
        {
            cb.Invoke(SaveFilePanel(title, directory, defaultName, extension));
        }

        public static void SaveFilePanelAsync(string title, string directory, string defaultName, ExtensionFilter[] extensions, Action<string> cb)
        {
            cb.Invoke(SaveFilePanel(title, directory, defaultName, extensions));
        }

        static ExtensionFilter[] Filters(string extension)
        {
            return string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter("", extension) };
        }

        // The given paths that some filter takes, those of the first filter first (the one a dialog shows at the start).
        static string[] Pick(ExtensionFilter[] filters)
        {
            var paths = (Environment.GetEnvironmentVariable(PathsVariable) ?? "")
                .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(Path.GetFullPath);
            if (filters == null || filters.Length == 0)
                return paths.ToArray();
            return paths.Select(p => (p, i: Array.FindIndex(filters, f => Takes(f, p)))).Where(x => x.i >= 0)
                .OrderBy(x => x.i).Select(x => x.p).ToArray();
        }

        static bool Takes(ExtensionFilter filter, string path)
        {
            var ext = Path.GetExtension(path).TrimStart('.');
            return filter.Extensions == null || filter.Extensions.Any(e => e == "*" || string.Equals(e.TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase));
        }
    }
}

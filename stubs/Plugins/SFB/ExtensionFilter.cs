// Stand-in for the StandaloneFileBrowser asset: a file-type filter of a dialog, a name and its extensions ("*" takes any).
namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }
}

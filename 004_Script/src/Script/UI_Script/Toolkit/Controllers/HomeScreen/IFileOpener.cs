/*
 * Opens a file path, optionally marking it modified; by default the file is added to recently
 * opened models.
 */
namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IFileOpener
    {
        void OpenFile(string path, bool setToModified = false, string defaultFilePath = null, bool addToRecentlyOpenedModels = true);
    }
}

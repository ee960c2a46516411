/*
 * Opens models by path or by LDrawFile, or creates an empty model asynchronously.
 */
using Cysharp.Threading.Tasks;

namespace Script.Services
{
    public interface IModelLoaderService
    {
        /// <summary>
        /// Only path is required; setToModified defaults to false and addToRecentlyOpenedModels to
        /// true.
        /// </summary>
        void openModelByPath(string path, bool setToModified = false,
                             string defaultFilePath = null,
                             bool addToRecentlyOpenedModels = true);
        void openModelByLDrawFile(LDrawFile ldrawFile);
        UniTask newEmptyModel();
    }
}

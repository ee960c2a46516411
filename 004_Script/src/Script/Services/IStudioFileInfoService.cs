/*
 * Loads file info asynchronously from a path, and parses it from or writes it to a string.
 */
using Cysharp.Threading.Tasks;

namespace Script.Services
{
    public interface IStudioFileInfoService
    {
        UniTask<StudioFileInfo> LoadFileInfo(string ioFilePath);
        StudioFileInfo ParseFileInfo(string infoStr);
        string WriteFileInfoToString(StudioFileInfo studioFileInfo);
    }
}

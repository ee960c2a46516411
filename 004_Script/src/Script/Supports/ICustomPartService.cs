/*
 * Lists custom part folders, names and paths, and asynchronously reads a custom part file's header
 * into an LDrawModel.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Script.Supports
{
    public interface ICustomPartService
    {
        List<string> GetCustomFolderPathList();
        List<string> GetCustomPartsNameList();
        List<string> GetCustomPartsPathList();
        UniTask<LDrawModel> ReadCustomPartHeaderAsync(string filePath);
    }
}

using System.Collections.Generic;
using Script.Services;
using Zenject;

namespace Script.LDrawFiles
{
    /// <summary>
    /// A model file read for importing into the open file: its models, main model first, with the
    /// parts that use a submodel of the file linked to it.
    /// </summary>
    public interface ILDrawFileForImport
    {
        public class Factory : PlaceholderFactory<string, ILDrawFileForImport>
        {
        }

        StudioFileInfo StudioFileInfo { get; }
        List<LDrawModel> SubModels { get; }
    }
}

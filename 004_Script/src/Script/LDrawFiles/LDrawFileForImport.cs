/*
 * Builds an import view of a model file. LDrawFileLoader reads its lines and custom models, and
 * the constructor cuts the lines into consecutive models, each marked as a submodel. It then links
 * every part whose name matches a model or custom model file name, ignoring case, to that model.
 */
using System.Collections.Generic;
using Script.Services;
using Script.Supports;

namespace Script.LDrawFiles
{
    /// <summary>
    /// Reads a model file without opening it: nothing is registered in the model library, so the
    /// importer decides which models join the open file.
    /// </summary>
    public class LDrawFileForImport : ILDrawFileForImport
    {
        public StudioFileInfo StudioFileInfo { get; }
        public List<LDrawModel> SubModels { get; } = new List<LDrawModel>();

        public LDrawFileForImport(string path, IStudioFileInfoService studioFileInfoService)
        {
            var content = LDrawFileLoader.Read(path, studioFileInfoService);
            StudioFileInfo = content.StudioFileInfo;
            string[] lines = content.Lines;
            // The map is keyed by lower-case file name. A model read from the lines replaces a
            // custom model of the same name.
            var byFileName = new Dictionary<string, LDrawModel>();
            foreach (var customModel in content.CustomModels)
                byFileName[customModel.FileName.ToLower()] = customModel;
            int start = 0;
            // The loop body runs before the test, so at least one model is always read.
            do
            {
                var range = LDrawModel.getRangeOfModel(lines, new Range(start, lines.Length - start));
                var model = new LDrawModel();
                model.initWithLines(lines, range);
                model.IsSubModel = true;
                SubModels.Add(model);
                byFileName[model.FileName.ToLower()] = model;
                // The next model starts just past this range. With 10 lines and a range ending at
                // 8, start becomes 9 and the loop stops, since fewer than two lines remain.
                start = range.EndIndex + 1;
            } while (start < lines.Length - 1);

            // Linking runs only after all models exist, so a part can refer to a model defined
            // later in the file.
            foreach (var model in SubModels)
                foreach (var part in model.SubLDrawPartsList)
                    if (byFileName.TryGetValue(part.PartName.ToLower(), out var subModel))
                        part.Model = subModel;
        }
    }
}

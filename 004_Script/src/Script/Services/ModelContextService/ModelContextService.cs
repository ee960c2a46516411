/*
 * Summarises the active model of the loaded file: whether it is a submodel, and its counts of
 * colliders, connectivity entries, bricks and steps.
 */
using UnityEngine;

namespace Script.Services.ModelContextService
{
    public readonly struct ModelContext
    {
        public bool IsSubmodel { get; }
        public int Colliders { get; }
        public int Connectivities { get; }
        public int Bricks { get; }
        public int Steps { get; }

        public ModelContext(bool isSubModel, int colliders, int connectivities, int bricks, int steps)
        {
            IsSubmodel = isSubModel;
            Colliders = colliders;
            Connectivities = connectivities;
            Bricks = bricks;
            Steps = steps;
        }
    }

    public class ModelContextService : IModelContextService
    {
        private readonly ILoadedFileService _loadedFileService;

        public ModelContextService(ILoadedFileService loadedFileService)
        {
            _loadedFileService = loadedFileService;
        }

        public ModelContext GetLoadedModelContext()
        {
            var loadedFile = _loadedFileService.LoadedFile;
            if (loadedFile == null)
            {
                // With no loaded file the result is default: not a submodel, and every count zero.
                return default;
            }

            var currentModel = loadedFile.ActiveModel;
            // The first entry of SubModels is treated as the main model, so any other active model
            // counts as a submodel.
            bool isSubModel = currentModel != loadedFile.SubModels[0];

            int collider = 0;
            int connectivity = 0;
            int bricks = 0;
            int steps = 0;

            try
            {
                for (int i = 0; i < currentModel.RecursiveSubLDrawPartsList.Count; i++)
                {
                    var lDrawModel = currentModel.RecursiveSubLDrawPartsList[i].Model;
                    // Entries with no model and submodel entries are skipped; a null collider or
                    // connectivity list adds zero.
                    if (lDrawModel != null && !lDrawModel.isSubModel)
                    {
                        collider += lDrawModel.ColliderList?.Count ?? 0;
                        connectivity += lDrawModel.ConnectivityList?.Count ?? 0;
                    }
                }

                bricks = currentModel.TotalBricks;
                steps = currentModel.Steps.Count;
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Failed to get the context of the loaded model:\n " + ex.Message);
                // Every count is set to -1 so callers can tell a failure from an empty model;
                // IsSubmodel keeps its computed value.
                collider = -1;
                connectivity = -1;
                bricks = -1;
                steps = -1;
            }

            return new ModelContext(isSubModel, collider, connectivity, bricks, steps);
        }
    }
}

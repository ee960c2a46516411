/*
 * A non-generic physics database service extending Zenject's IInitializable, with loading state,
 * clearing, per-model checks and custom physics loading, and a generic version that adds typed
 * physics lists per model and updates from loaded custom physics files.
 */
using System.Collections.Generic;
using Zenject;

namespace Script.Physics
{
    public interface IPhysicsDatabaseService : IInitializable
    {
        bool IsLoadingItems { get; }
        void Clear();
        bool IsPhysicsForModelLoaded(string modelFileName);
        void LoadCustomPhysics();
    }

    public interface IPhysicsDatabaseService<TPhysics, TPhysicsFile> : IPhysicsDatabaseService
    {
        List<TPhysics> GetPhysicsListForModel(string modelFileName);
        void UpdateLoadedFileCustomPhysics(Dictionary<string, TPhysicsFile> customPhysicsDic);
    }
}

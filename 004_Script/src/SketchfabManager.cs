using Studio.Common.Path;

/// <summary>
/// Keeps the folder of the Sketchfab export's cached data.
/// </summary>
public class SketchfabManager
{
    public string CachedDataPath { get; }

    public SketchfabManager(DynamicPathBase cachedSketchfabDataPath)
    {
        CachedDataPath = cachedSketchfabDataPath.Path;
    }
}

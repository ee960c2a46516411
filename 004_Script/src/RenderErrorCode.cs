/// <summary>
/// None is 0; five named error codes follow as 1 to 5.
/// </summary>
public enum RenderErrorCode
{
    None,
    RendererNotFound,
    TargetDirNotExist,
    ColladaNotExist,
    RendererError,
    ImageNotFound
}

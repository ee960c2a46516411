/// <summary>
/// A photorealistic render in the render queue: the renderer's settings for it.
/// </summary>
public class RenderInfo
{
    public KOGRendererConfig config;

    public RenderInfo(KOGRendererConfig config)
    {
        this.config = config;
    }
}

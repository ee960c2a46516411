/*
 * Supplies the context of the currently loaded model through one getter.
 */
namespace Script.Services.ModelContextService
{
    public interface IModelContextService
    {
        ModelContext GetLoadedModelContext();
    }
}

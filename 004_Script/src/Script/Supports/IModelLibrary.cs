/*
 * Reports whether a model, named by its file name, is optimized.
 */
namespace Script.Supports
{
    public interface IModelLibrary
    {
        bool IsModelOptimized(string modelFileName);
    }
}

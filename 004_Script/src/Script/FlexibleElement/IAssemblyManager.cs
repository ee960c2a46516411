/*
 * Holds the LDrawPart being edited, readable and settable by callers.
 */
namespace Script.FlexibleElement
{
    public interface IAssemblyManager
    {
        LDrawPart EditingPart { get; set; }
    }
}

/*
 * Classifies an undo entry as none, a new action or a sub-action.
 */
namespace Script.UndoRedo
{
    public enum UndoType
    {
        None,
        NewAction,
        SubAction
    }
}

using Script.UndoRedo;

namespace Script.Services
{
    internal static class UndoRecording
    {
        /// <summary>
        /// None records nothing; SubAction joins the step recorded just before.
        /// </summary>
        public static void Record(IUndoAction action, UndoType undoType)
        {
            if (undoType == UndoType.None)
                return;
            action.IsSubAction = undoType == UndoType.SubAction;
            UndoRedoManager.Instance.addAction(action);
        }
    }
}

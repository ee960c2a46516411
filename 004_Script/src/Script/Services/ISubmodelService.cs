using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.UndoRedo;

namespace Script.Services
{
    /// <summary>
    /// For services that need to deal with submodels
    /// </summary>
    public interface ISubmodelService
    {
        /// <summary>
        /// Move a list of parts into a submodel with the undoType command
        /// </summary>
        /// <returns> Returns whether the move was successful</returns>
        UniTask<bool> MovePartsIntoSubmodelWithDialog(IEnumerable<LDrawPart> parts, LDrawPart submodel, UndoType undoType);

        /// <summary>
        /// Move a list of parts into a submodel with the undoType command.
        /// </summary>
        /// <param name="parts">The parts being moved in the submodel</param>
        /// <param name="unlink">If the new submodel is linked to the original submodel.
        /// If true, the parts that are moved into a submodel are no longer part of the original submodel, and there's no pasted submodel file.</param>
        /// <returns> Returns whether the move was successful</returns>
        bool MovePartsIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel, UndoType undoType, bool unlink);

        /// <summary>
        /// Check if a list of parts can be moved into a submodel
        /// </summary>
        bool CanMovePartsIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel);
    }
}

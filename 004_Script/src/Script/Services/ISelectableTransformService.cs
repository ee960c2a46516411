using System.Collections.Generic;
using Script.UndoRedo;
using UnityEngine;

namespace Script.Services
{
    /// <summary>
    /// Initial transforms are captured when transforming begins, so TryGetInitialTransform can fail
    /// for a selectable that was never begun.
    /// </summary>
    public interface ISelectableTransformService
    {
        /// <summary>
        /// List form of BeginTransformingSelectable. Both are closed by EndTransformingSelectables.
        /// </summary>
        void BeginTransformingSelectables(IReadOnlyList<ISelectable> selectables);
        
        /// <summary>
        /// Begin transforming the <see cref="ReferenceImage"/> object. Calling this is required whenever <see cref="ReferenceImage"/> is going to be transformed.
        /// At the end of transformation, process by calling <see cref="EndTransformingSelectables"/> method.
        /// </summary>
        void BeginTransformingSelectable(ISelectable selectable);
        
        /// <summary>
        /// End the selectable-transforming process. Apply and record the operation with the undoType command
        /// </summary>
        bool EndTransformingSelectables(UndoType undoType);

        /// <summary>
        /// Get the initial transformation of the selectable before transform begins
        /// </summary>
        bool TryGetInitialTransform(ISelectable selectable, out Matrix4x4 transform);
    }
}

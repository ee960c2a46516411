/*
 * Undo step that moves selectables between two transform snapshots, each a dictionary from
 * selectable to a TRS matrix. Undo and redo decompose the stored matrices into Position, Rotation
 * and Scale on each selectable in that snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Script.UndoRedo.Selectables
{
    public class TransformSelectablesAction : UndoAction
    {
        private readonly Dictionary<ISelectable, Matrix4x4> _originalTransforms;
        private readonly Dictionary<ISelectable, Matrix4x4> _newTransforms;

        /// <summary>
        /// Both dictionaries are kept by reference, not copied, so later edits to them by the
        /// caller change what undo and redo apply.
        /// </summary>
        public TransformSelectablesAction(Dictionary<ISelectable, Matrix4x4> originalTransforms, Dictionary<ISelectable, Matrix4x4> newTransforms)
        {
            _originalTransforms = originalTransforms;
            _newTransforms = newTransforms;
        }

        public override void undo()
        {
            UpdateTransforms(_originalTransforms);
        }

        public override void redo()
        {
            UpdateTransforms(_newTransforms);
        }

        private void UpdateTransforms(Dictionary<ISelectable, Matrix4x4> transforms)
        {
            foreach (var transform in transforms)
            {
                transform.Key.Position = transform.Value.GetPosition();
                transform.Key.Rotation = transform.Value.rotation;
                transform.Key.Scale = transform.Value.lossyScale;
            }
        }
        
        // It is necessary to update the transforms that were changed separately from this action, so the redo option works instead of just snapping back to the original transforms.
        public void UpdateNewTransformsToCurrent()
        {
            // Keys are copied to a list first, because assigning into a Dictionary while
            // enumerating its Keys throws InvalidOperationException.
            foreach (var key in _newTransforms.Keys.ToList())
            {
                _newTransforms[key] = Matrix4x4.TRS(key.Position, key.Rotation, key.Scale); 
            }
        }
    }
}

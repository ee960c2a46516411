/*
 * Tracks a move, turn or scale across calls. Begin stores each selectable's starting transform,
 * and End compares it with the current one and then empties the store. Only selectables that
 * changed go into the undo action, as maps of old and new transforms, and nothing is recorded when
 * none changed.
 */
using System.Collections.Generic;
using Script.UndoRedo;
using Script.UndoRedo.Selectables;
using UnityEngine;

namespace Script.Services
{
    /// <summary>
    /// Keeps the transforms selectables had when a move, turn or scale began, and records the change
    /// as one undo step when it ends.
    /// </summary>
    public class SelectableTransformService : ISelectableTransformService
    {
        /// <summary>
        /// Filled by Begin and emptied by End; in between, it holds each selectable's starting
        /// transform as a TRS matrix.
        /// </summary>
        private readonly Dictionary<ISelectable, Matrix4x4> _initialTransforms = new Dictionary<ISelectable, Matrix4x4>();

        public static SelectableTransformService Instance { get; private set; }

        public SelectableTransformService()
        {
            Instance = this;
        }

        public void BeginTransformingSelectables(IReadOnlyList<ISelectable> selectables)
        {
            foreach (var selectable in selectables)
                BeginTransformingSelectable(selectable);
        }

        public void BeginTransformingSelectable(ISelectable selectable)
        {
            // The first Begin for a selectable wins, so calling Begin again mid-transform keeps
            // the real starting transform.
            if (!_initialTransforms.ContainsKey(selectable))
                _initialTransforms.Add(selectable, GetTransform(selectable));
        }

        /// <summary>
        /// True when any selectable moved; the move is recorded unless undoType is None.
        /// </summary>
        public bool EndTransformingSelectables(UndoType undoType)
        {
            var original = new Dictionary<ISelectable, Matrix4x4>();
            var changed = new Dictionary<ISelectable, Matrix4x4>();
            foreach (var pair in _initialTransforms)
            {
                var current = GetTransform(pair.Key);
                if (current == pair.Value)
                    continue;
                original.Add(pair.Key, pair.Value);
                changed.Add(pair.Key, current);
            }
            // Cleared whether or not anything moved, so the next Begin starts fresh.
            _initialTransforms.Clear();

            if (changed.Count == 0)
                return false;
            // With None, the move still counts as done and returns true, but it is not added to
            // the history.
            if (undoType != UndoType.None)
            {
                UndoRedoManager.Instance.addAction(new TransformSelectablesAction(original, changed)
                {
                    IsSubAction = undoType == UndoType.SubAction
                });
            }
            return true;
        }

        public bool TryGetInitialTransform(ISelectable selectable, out Matrix4x4 transform)
        {
            // This finds something only between Begin and End.
            return _initialTransforms.TryGetValue(selectable, out transform);
        }

        private static Matrix4x4 GetTransform(ISelectable selectable)
        {
            // Position, rotation and scale are folded into one matrix so that a single comparison
            // covers all three.
            return Matrix4x4.TRS(selectable.Position, selectable.Rotation, selectable.Scale);
        }
    }
}

/*
 * Split replaces each selected assembly with new parts built from its sub-parts. Merge looks
 * through the assembly entries of the part-id mapping for a loaded model whose sub-part names
 * match the selection, derives that model's transform from the first selected part, and replaces
 * the selection with one part. Both routes end in Swap, which applies the undo action, records it
 * and selects the new parts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PriviNex.PartUtils {
    /// <summary>
    /// Splits selected assembly parts into the parts they are made of, and merges selected parts that
    /// make up an assembly back into it; each as one undo step.
    /// </summary>
    public class SplitMergeManager {
        /// <summary>
        /// A selected part counts as sitting at a sub-part's place when the two positions are
        /// closer than this distance.
        /// </summary>
        const float PositionTolerance = 0.1f;

        static SplitMergeManager _instance;

        public static SplitMergeManager Instance => _instance ?? (_instance = new SplitMergeManager());

        static List<LDrawPart> SelectedParts => SelectionManager.Instance.SelectingList;

        /// <summary>
        /// A one-part assembly is never split, because splitting it would swap one part for one
        /// part.
        /// </summary>
        static bool IsSplittable(LDrawPart part) =>
            part.Model != null && part.Model.IsAssembly && part.Model.SubLDrawPartsList.Count > 1;

        public bool CanSplit() => SelectedParts.Any(IsSplittable);

        public bool CanMerge() => FindAssembly(SelectedParts, false, out _) != null;

        public void Split() {
            var undo = new OneToManyPartSwapUndo();
            var newParts = new List<LDrawPart>();
            foreach (var part in SelectedParts.Where(IsSplittable).ToList()) {
                var subParts = part.Model.SubLDrawPartsList.Select(sub => {
                    // The world matrix is the assembly's matrix times the sub-part's local matrix.
                    // The order matters because matrix multiplication is not commutative.
                    var newPart = new LDrawPart(sub) { TransformMatrix = part.TransformMatrix * sub.TransformMatrix };
                    // Sub-parts drawn in the main colour take the assembly's colour, and the other
                    // sub-parts keep their own colour.
                    if (sub.ColorCode == LDrawTable.MAIN_COLOR) newPart.ColorCode = part.ColorCode;
                    return newPart;
                }).ToList();
                undo.AddSwapedPart(part, subParts);
                newParts.AddRange(subParts);
            }
            // When nothing in the selection is splittable, the undo has no from-parts, so Swap
            // returns and nothing changes.
            Swap(undo, newParts);
        }

        /// <summary>
        /// With force, the parts only need to be the assembly's parts; otherwise they must also sit
        /// where the assembly places them.
        /// </summary>
        public void Merge(bool force) {
            var parts = SelectedParts.ToList();
            var assembly = FindAssembly(parts, force, out var transform);
            if (assembly == null) return;

            // The merged part takes its colour from the first selected part.
            var mergedPart = new LDrawPart(assembly.FileName) { TransformMatrix = transform, ColorCode = parts[0].ColorCode };
            var undo = new OneToManyPartSwapUndo();
            undo.AddSwapedPart(parts, mergedPart);
            Swap(undo, new List<LDrawPart> { mergedPart });
        }

        static void Swap(OneToManyPartSwapUndo undo, List<LDrawPart> newParts) {
            if (undo.fromParts.Count == 0) return;
            // The selection is cleared before the swap and refilled afterwards, so it ends up
            // holding only the new parts.
            SelectionManager.Instance.clearSelection();
            undo.redo();
            UndoRedoManager.Instance.addAction(undo);
            SelectionManager.Instance.addToSelection(newParts);
        }

        /// <summary>
        /// A loaded assembly made of exactly these parts, and the transform that puts it in their
        /// place (taken from the first part).
        /// </summary>
        static LDrawModel FindAssembly(List<LDrawPart> parts, bool force, out Matrix4x4 transform) {
            transform = Matrix4x4.identity;
            // Fewer than two parts are never merged.
            if (parts.Count < 2 || PartIdInfoManager.Instance == null) return null;

            // Sorting the lower-cased names makes the comparison ignore order and case but keep
            // counts. For example, [B, a, a] becomes [a, a, b] and matches only an assembly with
            // two a parts and one b part.
            var names = parts.Select(p => p.PartName.ToLower()).OrderBy(n => n).ToList();
            foreach (var info in PartIdInfoManager.Instance.mappingMap.Values) {
                if (!info.isAssembly) continue;
                var model = ModelLibrary.Instance.getModelForFileName(info.ldrawItemNo);
                var subParts = model?.SubLDrawPartsList;
                if (subParts == null || subParts.Count != parts.Count ||
                    !subParts.Select(p => p.PartName.ToLower()).OrderBy(n => n).SequenceEqual(names)) continue;

                // This is always found because the name lists matched. When several sub-parts
                // share the name, only the alignment to the first of them is tried.
                var first = subParts.First(p => p.PartName.ToLower() == parts[0].PartName.ToLower());
                // Chosen so that candidate times first.TransformMatrix equals the first selected
                // part's world matrix exactly.
                var candidate = parts[0].TransformMatrix * first.TransformMatrix.inverse;
                // The first assembly that passes wins. With force there is no position check, so
                // the first name match in the mapping's order is taken.
                if (force || FitsInPlace(parts, subParts, candidate)) {
                    transform = candidate;
                    return model;
                }
            }
            return null;
        }

        static bool FitsInPlace(List<LDrawPart> parts, List<LDrawPart> subParts, Matrix4x4 transform) {
            var unmatched = new List<LDrawPart>(parts);
            foreach (var sub in subParts) {
                // Column 3 of the matrix holds the translation.
                Vector3 position = (transform * sub.TransformMatrix).GetColumn(3);
                var match = unmatched.FirstOrDefault(p => p.PartName.ToLower() == sub.PartName.ToLower() &&
                                                          ((Vector3)p.TransformMatrix.GetColumn(3) - position).magnitude < PositionTolerance);
                if (match == null) return false;
                // Each selected part can match only one sub-part, so two identical sub-parts need
                // two distinct selected parts.
                unmatched.Remove(match);
            }
            return true;
        }
    }
}

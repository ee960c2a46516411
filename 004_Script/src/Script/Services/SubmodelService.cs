/*
 * Moves world parts into a user-level submodel, expressing each part's transform relative to that
 * submodel. Requests are first filtered to drop the submodel itself and parts already inside its
 * model. They are then checked so that no model ends up nested inside itself. When the submodel's
 * model has more than one instance in the world, the dialog path asks whether to change every
 * instance or to unlink this one onto its own cloned model. The move then runs, with or without
 * undo actions. Instance is set in Initialize and cleared in Dispose.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.UI_Script.PopUpDialog;
using Script.UndoRedo;
using Zenject;

namespace Script.Services
{
    public class SubmodelService : ISubmodelService, IInitializable, IDisposable
    {
        private BelleMexWrapper _belleMexWrapper;
        private YesNoDialog_Factory _yesNoDialogFactory;
        public static SubmodelService Instance { get; private set; }
        
        
        public SubmodelService(BelleMexWrapper belleMexWrapper, YesNoDialog_Factory yesNoDialogFactory)
        {
            _belleMexWrapper = belleMexWrapper;
            _yesNoDialogFactory = yesNoDialogFactory;
        }

        public async UniTask<bool> MovePartsIntoSubmodelWithDialog(IEnumerable<LDrawPart> parts, LDrawPart submodel, UndoType undoType)
        {
            // The filtered list can end up empty, for example when every selected part already
            // belongs to the submodel's model; nothing happens in that case.
            var partsList = GetMoveIntoPartsList(parts, submodel);

            if (partsList.Count == 0)
            {
                return false;
            }

            // With a single instance there is nothing to unlink, so the move runs at once without
            // asking.
            if (!submodel.Model.IsHaveMoreThanOneAssignedPartInWorld)
            {
                return InternalMovePartsIntoSubmodel(partsList, submodel, undoType, false);
            }

            var dialog = _yesNoDialogFactory.Create(new YesNoDialogInitializationData
            {
                Title = "Affecting multiple instances",
                Text = "This submodel has multiple instances. Do you want to apply to all instances?",
                YesText = "Apply to all.",
                NoText = "Unlink this submodel"
            });
            bool? result = null;
            
            // "Yes" (b == true) applies the change to every instance, so unlink is the negation of
            // the answer. Cancelling leaves every part where it was and yields false.
            dialog.OnSubmit += b => result = InternalMovePartsIntoSubmodel(partsList, submodel, undoType, !b);
            dialog.OnCancel += () => result = false;
            // Polls until one of the two dialog callbacks has assigned result.
            await UniTask.WaitUntil(() => result!= null);
            return result.Value;
        }

        public bool MovePartsIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel, UndoType undoType, bool unlink)
        {
            return InternalMovePartsIntoSubmodel(GetMoveIntoPartsList(parts, submodel), submodel, undoType, unlink);
        }

        private bool InternalMovePartsIntoSubmodel(List<LDrawPart> parts, LDrawPart submodel, UndoType undoType, bool unlink)
        {
            // Guards both public paths against an empty list and against nesting a model inside
            // itself, logging instead of throwing.
            if (parts.Count == 0 || !CanMovePartsIntoSubmodel(parts, submodel))
            {
                UnityEngine.Debug.LogException(new Exception("Invalid call to MovePartsIntoSubmodel."));
                return false;
            }
            
            // Unlinking gives this submodel instance a cloned model, so the move changes only this
            // instance. The unlink is recorded first, and undoType is switched to SubAction so the
            // remove, transform and add actions recorded next are flagged as sub-actions.
            if (unlink)
            {
                var originalModel = submodel.Model;
                var clonedModel = _belleMexWrapper.unlinkSubModel(submodel);
                if (undoType != UndoType.None)
                {
                    UndoRedoManager.Instance.addAction(new UnlinkSubmodelAction(submodel, originalModel, clonedModel)
                    {
                        IsSubAction = undoType == UndoType.SubAction,
                    });
                    undoType = UndoType.SubAction;
                }
            }

            if (undoType == UndoType.None)
            {
                RemoveAndAddToSubmodel(parts, submodel);
                return true;
            }
            
            RemoveAndAddToSubmodelWithUndoActions(parts, submodel, undoType);
            return true;
        }

        /// <summary>
        /// Records three undo actions in order: remove, transform (world matrices before, local
        /// matrices after), then add. Only the remove action takes its sub-action flag from
        /// undoType; the other two are always sub-actions.
        /// </summary>
        private void RemoveAndAddToSubmodelWithUndoActions(List<LDrawPart> parts, LDrawPart submodel, UndoType undoType)
        {
            var matricesBefore = new List<UnityEngine.Matrix4x4>();
            foreach (var part in parts)
            {
                matricesBefore.Add(part.TransformMatrix);
            }

            var subaction = new RemoveBricksAction(parts)
            {
                IsSubAction = undoType == UndoType.SubAction
            };
            UndoRedoManager.Instance.addAction(subaction);
            
            RemoveAndAddToSubmodel(parts, submodel);

            var matricesAfter = new List<UnityEngine.Matrix4x4>();
            foreach (var part in parts)
            {
                matricesAfter.Add(part.TransformMatrix);
            }
            
            var transformAction = new TransformBricksAction(parts,
                matricesBefore,
                matricesAfter)
            {
                IsSubAction = true
            };
            UndoRedoManager.Instance.addAction(transformAction);
            
            var addAction = new AddBricksAction(parts)
            {
                IsSubAction = true
            };
            UndoRedoManager.Instance.addAction(addAction);
        }
        
        private void RemoveAndAddToSubmodel(List<LDrawPart> parts, LDrawPart submodel)
        {
            _belleMexWrapper.removeBricks(parts, false, true, true);
            // Multiplying by the inverse of the submodel's matrix turns each world matrix into a
            // submodel-local one, so parts stay where they appear. For example, with the submodel
            // translated by (10,0,0), a part at (12,0,0) becomes (2,0,0).
            var inv = submodel.TransformMatrix.inverse;
            foreach (var part in parts)
            {
                part.TransformMatrix = inv * part.TransformMatrix;
            }
            // Parts always go into the first step of the submodel's model.
            _belleMexWrapper.addBricks(submodel.Model.Steps[0], parts, false, true);
        }

        private List<LDrawPart> GetMoveIntoPartsList(IEnumerable<LDrawPart> parts, LDrawPart submodel)
        {
            var result = new List<LDrawPart>();
            foreach (var part in parts)
            {
                // Skips the target submodel itself and any part whose parent step already belongs
                // to the target model.
                if (part == submodel || part.ParentStep?.ParentModel == submodel.Model)
                {
                    continue;
                }
                result.Add(part);
            }

            return result;
        }


        /// <summary>
        /// Returns false if the target is not a user-level submodel. It also returns false if any
        /// part, searched recursively through the steps of nested user-level submodels, is an
        /// instance of the target's model. For example, moving a submodel that contains an instance
        /// of B into B fails.
        /// </summary>
        public bool CanMovePartsIntoSubmodel(IEnumerable<LDrawPart> parts, LDrawPart submodel)
        {
            if (!submodel.Model.IsUserLevelSubModel)
            {
                return false;
            }

            foreach (var part in parts)
            {
                if (part.Model.IsUserLevelSubModel)
                {
                    if (part.Model == submodel.Model)
                    {
                        return false;
                    }

                    foreach (var partStep in part.Model.Steps)
                    {
                        if (!CanMovePartsIntoSubmodel(partStep.SubParts, submodel))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public void Initialize()
        {
            Instance = this;
        }
        
        public void Dispose()
        {
            Instance = null;
        }
    }
}

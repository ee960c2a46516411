/*
 * Undo step whose only data is the part. Undo and redo do the same thing: they clear the part's
 * cached render texture and tell the current step editor that its step changed, so either
 * direction forces a fresh rendering.
 */
using UnityEngine;

namespace Script.UndoRedo.InstMaker
{
    public class Ins_PageDesign_UpdatePartDummyAction : UndoAction
    {
        private readonly LDrawPart _targetPart;

        public Ins_PageDesign_UpdatePartDummyAction(LDrawPart targetPart)
        {
            _targetPart = targetPart;
        }

        public override void undo()
        {
            RenderTextureGenerator.ClearTextureCache(_targetPart);
            // 4740: partListItem의 Preview Image를 업데이트 하기 위함
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }

        public override void redo()
        {
            RenderTextureGenerator.ClearTextureCache(_targetPart);
            // 4740: partListItem의 Preview Image를 업데이트 하기 위함
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }
    }
}

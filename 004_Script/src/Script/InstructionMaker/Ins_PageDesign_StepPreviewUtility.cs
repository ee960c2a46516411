/*
 * Computes camera target offsets for a step's preview, using the render-texture world to project
 * between world and screen space. One method aligns the view with the previous step's preview; the
 * other centers the step's parts. Both turn a screen-space shift into a world shift and subtract
 * it from the step's current TargetPosOffset.
 */
using UnityEngine;

namespace Script.InstructionMaker
{
    public class Ins_PageDesign_StepPreviewUtility
    {
        /// <summary>
        /// Returns Vector3.zero when the step can't snap to a previous step's preview.
        /// </summary>
        public static Vector3 GetSnapToPrevStepTargetPosOffset(Ins_PageDesign_StepItemMeta stepItemMeta, CameraControlInfo cameraInfo = null)
        {
            Ins_StepItemData stepItemData = stepItemMeta.CachedStepItemData;
            var prevStepItemData = stepItemData.CanSnapinToPrevStepPreview();
            if (prevStepItemData == null)
            {
                return Vector3.zero;
            }

            // Without a caller-supplied camera, the step's own camera with its current offset is
            // used; passing one lets a caller evaluate another camera state.
            if (cameraInfo == null)
            {
                cameraInfo = new CameraControlInfo(stepItemData.GetUsedCameraControlInfo());
                cameraInfo.targetPos = cameraInfo.targetPos + stepItemData.TargetPosOffset;
            }

            var prevCameraInfo = new CameraControlInfo(prevStepItemData.GetUsedCameraControlInfo());
            prevCameraInfo.targetPos = prevCameraInfo.targetPos + prevStepItemData.TargetPosOffset;
            
            var targetPosScreenPos = Ins_RenderTextureWorldExtension.Current.GetScreenSpacePosFromWorldPos(prevCameraInfo, prevCameraInfo.targetPos);
            // This measures how far the previous step's target appears from its own screen
            // position when seen through this step's camera.
            var deltaOffset = Ins_RenderTextureWorldExtension.Current.GetScreenSpacePosFromWorldPos(cameraInfo, prevCameraInfo.targetPos) - targetPosScreenPos;

            var calcDeltaWorldOffset = Ins_RenderTextureWorldExtension.Current.GetWorldPosDiffFromScreenPos(cameraInfo, deltaOffset, Vector2.zero);

            // Subtracting the world equivalent of that screen gap moves this view so the previous
            // target lands where it sits in the previous preview.
            var result = stepItemData.TargetPosOffset - calcDeltaWorldOffset;
            return result;
        }
        
        public static Vector3 GetSnapToCenterTargetPosOffset(Ins_PageDesign_StepItemMeta stepItemMeta, int componentScale, CameraControlInfo cameraInfo = null)
        {
            Ins_StepItemData stepItemData = stepItemMeta.CachedStepItemData;
            
            if (cameraInfo == null)
            {
                cameraInfo = new CameraControlInfo(stepItemData.GetUsedCameraControlInfo());
                cameraInfo.targetPos = cameraInfo.targetPos + stepItemData.TargetPosOffset;
            }

            // The rect covers the step's LDraw parts as projected by this camera at the given
            // component scale.
            var screenRect = Ins_RenderTextureWorldExtension.Current.GetScreenRectForStep(stepItemData.SerializedStep.LDrawStep, cameraInfo, componentScale, out _);
            
            
            // The rect center is converted against Vector2.zero into a world shift, which is then
            // subtracted from the offset.
            var calcDeltaWorldOffset = Ins_RenderTextureWorldExtension.Current.GetWorldPosDiffFromScreenPos(cameraInfo, screenRect.center, Vector2.zero);

            var result = stepItemData.TargetPosOffset - calcDeltaWorldOffset;
            return result;
        }
    }
}

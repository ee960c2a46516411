/*
 * Builds a new LDrawFile for animated rendering whose single model holds the source's active model
 * as a flat list of steps, with every part's placement baked into its matrix. For the ShowBySteps
 * sequence, SerializeSteps keeps the existing step division and splices user-level submodels'
 * steps in by recursion. Any other sequence discards the steps and asks the instruction step
 * editor's downward-connection chunking to divide the parts, recursing into submodels through
 * AutoGenerateSteps. Both paths skip hidden primitives, drop non-part primitives and empty steps,
 * and copy each part with LDrawPart(part, false) before setting its matrix.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.Render
{
    public static class AnimatedRenderUtility
    {
        public static LDrawFile CreateLDrawFileForAnimation(LDrawFile ldrawFile, RenderPrefAnim.BuildingSeqT type)
        {
            LDrawFile ld = new LDrawFile();
            LDrawModel model = new LDrawModel();

            // The new model is marked parsed and takes the source's names; only its steps are
            // filled in below.
            model.IsParsed = true;
            model.IsSubModel = true;
            model.ModelName = ldrawFile.ActiveModel.ModelName;
            model.FileName = ldrawFile.ActiveModel.FileName;

            ld.ActiveModel = model;
            ld.SubModels.Add(model);

            if (type == RenderPrefAnim.BuildingSeqT.ShowBySteps)
            {
                List<LDrawStep> steps = SerializeSteps(ldrawFile.ActiveModel, Matrix4x4.identity);

                for (int i = 0; i < steps.Count; i++)
                {
                    model.addStep(steps[i]);
                }
            }
            else
            {
                List<LDrawStep> steps = AutoGenerateSteps(ldrawFile.ActiveModel, Matrix4x4.identity);

                for (int i = 0; i < steps.Count; i++)
                {
                    model.addStep(steps[i]);
                }
            }

            return ld;
        }

        /// <summary>
        /// List<LDrawStep> 형태의 Model을 배치된 위치값이 합쳐진 Matrix를 계산하여 Serialize함.
        /// </summary>
        /// <param name="model"> 원본 LDrawFile의 ActiveModel</param>
        public static List<LDrawStep> SerializeSteps(LDrawModel model, Matrix4x4 matrix)
        {
            List<LDrawStep> stepList = new List<LDrawStep>();
            for (int j = 0; j < model.Steps.Count; ++j)
            {
                LDrawStep step = model.Steps[j];
                LDrawStep newStep = new LDrawStep();

                for (int k = 0; k < step.SubPrimitives.Count; k++)
                {
                    LDrawPrimitive comp = step.SubPrimitives[k];

                    if (comp.IsHided)
                    {
                        continue;
                    }

                    if (comp is LDrawPart)
                    {
                        LDrawPart part = comp as LDrawPart;

                        if (part.Model.IsUserLevelSubModel)
                        {
                            // A submodel's steps are appended as soon as its part is met, so they
                            // come before the step holding this step's other parts. The parent
                            // matrix goes on the left, so the result is matrix * local.
                            stepList.AddRange(SerializeSteps(part.Model, matrix * part.TransformMatrix));
                        }
                        else
                        {
                            // 이 새로 파트를 생성하는 곳에서, 파트를 다시 생성하지 않도록 하려면, LDrawPart(LDrawPart sample, bool copy) 생성자를 호출하면 됨.
                            LDrawPart newPart = new LDrawPart(part, false);
                            newPart.TransformMatrix = matrix * newPart.TransformMatrix;
                            newStep.addSubPrimitive(newPart);
                        }
                    }
                }

                // A step whose primitives were all hidden, non-part or submodels is dropped.
                if (newStep.SubPrimitives.Count > 0)
                {
                    stepList.Add(newStep);
                }
            }

            return stepList;
        }

        /// <summary>
        /// Step없는 Model파일에 대한 Step을 자동 구축함.
        /// </summary>
        /// <param name="model"> 원본 LDrawFile의 ActiveModel</param>
        private static List<LDrawStep> AutoGenerateSteps(LDrawModel model, Matrix4x4 matrix)
        {
            List<LDrawStep> stepList = new List<LDrawStep>();

            // With partsOutSubmodel false, each submodel stays a single part here, and its
            // placement is already combined with matrix.
            List<LDrawPart> partlist = SerializeParts(model, matrix, false);
            // Try to generate steps in instruction mode.
            List<List<LDrawPart>> autoGenSteps = Ins_StepEditor_Viewport_UI.DivideIntoSteps_ChunkByDownwardConnection(
                true, 5, false, partlist);
            // When the chunking returns null, this model contributes no steps.
            if (autoGenSteps == null)
            {
                return stepList;
            }

            // Add all steps.
            for (int i = 0; i < autoGenSteps.Count; i++)
            {
                List<LDrawPart> partsOfStep = autoGenSteps[i];

                LDrawStep newStep = new LDrawStep();
                List<LDrawStep> subModelStepList = new List<LDrawStep>();

                for (int j = 0; j < partsOfStep.Count; j++)
                {
                    var part = partsOfStep[j];

                    if (part.Model.IsUserLevelSubModel)
                    {
                        // part.TransformMatrix already includes matrix from SerializeParts, so it
                        // is passed alone as the parent transform for the submodel's own parts.
                        List<LDrawStep> tmpModelStepList = AutoGenerateSteps(part.Model, part.TransformMatrix);
                        foreach (var step in tmpModelStepList)
                        {
                            subModelStepList.Add(step);
                        }
                    }
                    else
                    {
                        newStep.addSubPrimitive(part, true);
                    }
                }

                // Even if the submodel has only one step, it is not added and added to the subModelStepList to create a step for more parts.
                if (newStep.SubPrimitives.Count > 0)
                {
                    stepList.Add(newStep);
                }

                // Submodel steps follow this chunk's own step, so chunk order is kept.
                if (subModelStepList.Count > 0)
                {
                    foreach (var step in subModelStepList)
                    {
                        stepList.Add(step);
                    }
                }
            }

            return stepList;
        }

        /// <summary>
        /// 배치된 위치값이 합쳐진 Matrix를 계산하여 Serialize 된 파트 리스트 반환
        /// </summary>
        /// <param name="model"> 원본 LDrawFile의 ActiveModel</param>
        /// <param name="partsOutSubmodel"> SubModel의 Parts까지 포함 여부</param>
        private static List<LDrawPart> SerializeParts(LDrawModel model, Matrix4x4 matrix, bool partsOutSubmodel)
        {
            List<LDrawPart> partsList = new List<LDrawPart>();
            for (int j = 0; j < model.Steps.Count; ++j)
            {
                LDrawStep step = model.Steps[j];

                for (int k = 0; k < step.SubPrimitives.Count; k++)
                {
                    LDrawPrimitive comp = step.SubPrimitives[k];

                    if (comp.IsHided)
                    {
                        continue;
                    }

                    if (comp is LDrawPart)
                    {
                        LDrawPart part = comp as LDrawPart;

                        // When partsOutSubmodel is true, submodel parts are replaced by their own
                        // parts, recursively, with transforms composed down the chain. For
                        // example, a part inside a submodel placed at M1, within a model at M0,
                        // ends up with M0 * M1 * local.
                        if (partsOutSubmodel && part.Model.IsUserLevelSubModel)
                        {
                            partsList.AddRange(SerializeParts(part.Model, matrix * part.TransformMatrix, partsOutSubmodel));
                        }
                        else
                        {
                            // 이 새로 파트를 생성하는 곳에서, 파트를 다시 생성하지 않도록 하려면, LDrawPart(LDrawPart sample, bool copy) 생성자를 호출하면 됨.
                            LDrawPart newPart = new LDrawPart(part, false);
                            newPart.TransformMatrix = matrix * newPart.TransformMatrix;
                            partsList.Add(newPart);
                        }
                    }
                }
            }

            return partsList;
        }
    }
}

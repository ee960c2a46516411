using UnityEngine;

/// <summary>
/// A step's row in the step list: a click chooses the step; a step's row dropped on it moves that
/// step to its place.
/// </summary>
public class StepList_StepItem : MonoBehaviour
{
    public LDrawStep Step { get; set; }

    private void OnClick()
    {
        StepList.current.HandleOnClickStep(Step);
    }

    private void OnDrop(GameObject dropped)
    {
        var item = dropped != null ? dropped.GetComponent<StepList_StepItem>() : null;
        if (item == null || item == this || item.Step.ParentModel != Step.ParentModel)
            return;
        BelleMexWrapper.Instance.changeStepIndex(item.Step, Step.ParentModel.Steps.IndexOf(Step));
    }
}

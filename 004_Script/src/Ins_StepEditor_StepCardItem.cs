using UnityEngine;

/// <summary>
/// A step in the step editor's step list: its picture and title. A click makes it the current step.
/// </summary>
public class Ins_StepEditor_StepCardItem : MonoBehaviour
{
    public UITexture m_Texture;
    public UILabel m_Title;

    private bool m_isStarted;

    public Ins_StepEditor_StepItemMeta ItemMeta { get; set; }

    private void Start()
    {
        m_isStarted = true;
    }

    private void OnClick()
    {
        if (ItemMeta != null)
            Ins_StepEditor.Current.CurrentStep = ItemMeta.Step;
    }

    /// <summary>
    /// False until the card has started or while it has no step.
    /// </summary>
    public bool UpdateAll()
    {
        if (!m_isStarted || ItemMeta == null)
            return false;
        m_Title.text = ItemMeta.Title;
        if (ItemMeta.CachedTexture == null)
        {
            ItemMeta.CachedTexture = RenderTextureGenerator.makeTexture(ItemMeta.Step, m_Texture.width, m_Texture.height,
                Ins_RenderTextureWorldExtension.GenerateCameraControlInfoForStep(ItemMeta.Step), out _, true);
        }
        m_Texture.mainTexture = ItemMeta.CachedTexture;
        return true;
    }

    /// <summary>
    /// Moves the step to the index in its model, kept inside the model's steps.
    /// </summary>
    public static void HandleMoveStepTo(LDrawStep step, int index)
    {
        var steps = step.ParentModel.Steps;
        index = Mathf.Clamp(index, 0, steps.Count - 1);
        if (steps.IndexOf(step) == index)
            return;
        BelleMex.Instance.changeStepIndex(step, index);
        Ins_StepEditor.Current.NotifyCurrentStepChanged();
    }
}

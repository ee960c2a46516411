/*
 * Wraps one LDraw step as a step-list entry, relaying the step's content and description change
 * events to UI delegates, and clears its update flag once its card item refreshes. The Step setter
 * moves its two event subscriptions from the old step to the new one, so assigning null detaches
 * it. The card item, cached texture and part list are held here for the UI to fill and read.
 */
using System.Collections.Generic;

public class Ins_StepEditor_StepItemMeta : StepList_ItemMeta {

    private LDrawStep m_step;
    public Ins_StepEditor_SubModelItemMeta ParentModelItemMeta { get; set; }
    public UnityEngine.Texture CachedTexture { get; set; }
    public List<LDrawPart> CachedPartListToShow { get; set; }
    private Ins_StepEditor_StepCardItem m_stepItem;
    public Ins_StepEditor_StepCardItem StepItem {
        get {
            return m_stepItem;
        }
        set {
            if (m_stepItem == value) {
                return;
            }
            m_stepItem = value;
        }
    }

    // UI delegates
    public StepList_ItemMeta.VoidDelegate onStepContentsChanged;
    public StepList_ItemMeta.VoidDelegate onStepDescChanged;

    public LDrawStep Step {
        get {
            return m_step;
        }
        set {
            if (m_step != null) {
                m_step.onChangedSubPrimitive -= this.HandleStepContentsChanged;
                m_step.onChangedDesc -= this.HandleStepDescChanged;
            }
            m_step = value;
            if (m_step != null) {
                m_step.onChangedSubPrimitive += this.HandleStepContentsChanged;
                m_step.onChangedDesc += this.HandleStepDescChanged;
            }
        }
    }
    /// <summary>
    /// The base constructor receives EmptyStep, but MetaType is overwritten to StepItem right
    /// after. The title uses index as given, so index 3 yields "Step 3" and the default yields
    /// "Step 0".
    /// </summary>
    public Ins_StepEditor_StepItemMeta(LDrawStep step, int index = 0, int depth = 0)
        : base(MetaTypeT.EmptyStep) {
        this.MetaType = MetaTypeT.StepItem;
        this.Step = step;
        this.Depth = depth;
        this.Title = "Step " + index.ToString();
    }
    /// <summary>
    /// IsNeedUpdateState stays set while the card's UpdateAll returns false, so the update is
    /// retried on a later call. With no card there is nothing to refresh, and the flag is cleared.
    /// </summary>
    public override void UpdateState() {
        if(StepItem != null) {
            if(StepItem.UpdateAll()) {
                this.IsNeedUpdateState = false;
            }
        } else {
            this.IsNeedUpdateState = false;
        }
    }
    public override void ApplyChanges() {
        this.IsNeedApplyChanges = false;
    }
    /// <summary>
    /// The changed primitive is ignored; listeners only learn that the step's contents changed.
    /// </summary>
    private void HandleStepContentsChanged(LDrawPrimitive primitive) {
        NotifyStepContentsChanged();
    }
    public void NotifyStepContentsChanged()
    {
        if (onStepContentsChanged != null)
        {
            onStepContentsChanged();
        }
    }
    private void HandleStepDescChanged() {
        if (onStepDescChanged != null) {
            onStepDescChanged();
        }
    }
}

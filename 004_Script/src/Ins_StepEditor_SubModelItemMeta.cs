/// <summary>
/// A step-list entry for a submodel, built either from a part that references a model or directly
/// from a model. Model resolves through the part when one is set and otherwise returns the stored
/// model. Title is chosen at construction from the part name, the model name or the model
/// description. The private handlers raise IsNeedUpdateState or IsNeedApplyChanges or rename the
/// title. OnDestroy detaches them, together with the model's meta-info and step-index callbacks,
/// from the part.
/// </summary>
public class Ins_StepEditor_SubModelItemMeta : Ins_StepEditor_PartItemMeta {

    private LDrawModel m_Model;
    public LDrawModel Model {
        get {
            // A part's model takes precedence, so a value stored through the setter is hidden
            // whenever Part is non-null.
            return (this.Part != null) ? this.Part.Model : this.m_Model;
        }
        set {
            this.m_Model = value;
        }
    }
    public delegate void SubModelItemDelegate(Ins_StepEditor_SubModelItemMeta submodelItemMeta);

    private void OnHandleModelNameChanged(LDrawPart part) {
        this.Title = part.Model.ModelName;
        this.IsNeedUpdateState = true;
    }

    private void OnHandleStateChanged(LDrawPart part) {
        this.IsNeedUpdateState = true;
    }

    private void OnHandleStateChanged() {
        this.IsNeedUpdateState = true;
    }

    private void OnModelRenamed(LDrawPart part) {
        this.Title = part.PartName;
    }
    protected void OnDestroy() {
        if (this.m_part != null) {
            this.m_part.onHideChanged -= this.OnHandleStateChanged;
            this.m_part.onColorChanged -= this.OnHandleStateChanged;
            this.m_part.onSelectionStateChanged -= this.OnHandleSelectionStateChanged;
            this.m_part.onModelRenamed -= this.OnHandleModelNameChanged;
            this.m_part.onModelModified -= this.OnHandleStateChanged;
            if (this.m_part.Model != null) {
                EventDelegate.Remove(this.m_part.Model.onMetaInfoModified, OnHandleMetaInfoModified);
                EventDelegate.Remove(this.m_part.Model.onStepIndexModified, OnHandleStepIndexModified);
            }
        }
    }
    private void OnHandleStepIndexModified() {
        this.IsNeedApplyChanges = true;
    }

    public Ins_StepEditor_SubModelItemMeta() {
        this.MetaType = MetaTypeT.SubModelItem;
    }

    public Ins_StepEditor_SubModelItemMeta(LDrawPart part, int depth = 0)
        : this() {
        this.Part = part;
        this.Depth = depth;
        // Title choice: no model gives the part name, a user-level submodel gives its model name,
        // and any other model gives its description.
        if (part.Model == null) {
            this.Title = part.PartName;
        } else if (part.Model.IsUserLevelSubModel) {
            this.Title = part.Model.ModelName;
        } else {
            this.Title = part.Model.Description;
        }
    }
    public Ins_StepEditor_SubModelItemMeta(LDrawModel model)
        : this() {
        this.Depth = 0;
        this.Model = model;
        this.Title = model.ModelName;
    }
    public override void UpdateState() {
        if (this.PartItem != null) {
            // in case of partitem, update state should be handled in the part item.
            this.IsNeedUpdateState = false;
        }
        this.IsNeedUpdateState = false;
    }

    public override void ApplyChanges() {
        this.IsNeedApplyChanges = false;
    }

}

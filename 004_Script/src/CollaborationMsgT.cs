/// <summary>
/// The kinds of Build Together messages; a message's kind picks its payload class when it is read.
/// </summary>
public enum CollaborationMsgT
{
    Connect,
    JoinABuilder,
    LeaveABuilder,
    Chat,
    SelectingBricks,
    LoadModel,
    AddBricks,
    DeleteBricks,
    InsertBrick,
    InsertStep,
    DeleteSteps,
    MergeSteps,
    UpdateStepInfo,
    TransformUpdatedBricks,
    ChangeBricksColor,
    CreateSubModel,
    LinkSubModel,
    UnlinkSubModel,
    RenameSubModel,
    PartsOutSubModel,
    EditSubModel,
    EditSubModelEnd,
    EditAssembly,
    EndEditAssembly,
    EditFlexibleElement,
    EndEditFlexibleElement,
}

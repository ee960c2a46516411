/*
 * Turns Build Together messages into bytes and back. toBytes serializes the object with all its
 * subclass fields using Json.NET and encodes it as UTF-8. toMessage parses the JSON, reads msgType
 * and deserializes the JSON into the class registered for that kind in s_types. Each subclass
 * constructor passes its own kind, so msgType matches the class that was sent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// A Build Together message as it travels: UTF-8 JSON of its fields, whose msgType picks the
/// payload class when it is read back.
/// </summary>
public abstract class Collaboration_MessageA
{
    /// <summary>
    /// Has one entry for each of the 26 CollaborationMsgT values. A kind with no entry makes
    /// toMessage throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<CollaborationMsgT, Type> s_types = new Dictionary<CollaborationMsgT, Type>
    {
        { CollaborationMsgT.Connect, typeof(Collaboration_Connect) },
        { CollaborationMsgT.JoinABuilder, typeof(Collaboration_JoinABuilder) },
        { CollaborationMsgT.LeaveABuilder, typeof(Collaboration_LeaveABuilder) },
        { CollaborationMsgT.Chat, typeof(Collaboration_Chat) },
        { CollaborationMsgT.SelectingBricks, typeof(Collaboration_SelectingBricks) },
        { CollaborationMsgT.LoadModel, typeof(Collaboration_LoadModel) },
        { CollaborationMsgT.AddBricks, typeof(Collaboration_AddBricks) },
        { CollaborationMsgT.DeleteBricks, typeof(Collaboration_DeleteBricks) },
        { CollaborationMsgT.InsertBrick, typeof(Collaboration_InsertBrick) },
        { CollaborationMsgT.InsertStep, typeof(Collaboration_InsertStep) },
        { CollaborationMsgT.DeleteSteps, typeof(Collaboration_DeleteSteps) },
        { CollaborationMsgT.MergeSteps, typeof(Collaboration_MergeSteps) },
        { CollaborationMsgT.UpdateStepInfo, typeof(Collaboration_UpdateStepInfo) },
        { CollaborationMsgT.TransformUpdatedBricks, typeof(Collaboration_TransformUpdatedBricks) },
        { CollaborationMsgT.ChangeBricksColor, typeof(Collaboration_ChangeBricksColor) },
        { CollaborationMsgT.CreateSubModel, typeof(Collaboration_CreateSubModel) },
        { CollaborationMsgT.LinkSubModel, typeof(Collaboration_LinkSubModel) },
        { CollaborationMsgT.UnlinkSubModel, typeof(Collaboration_UnLinkSubModel) },
        { CollaborationMsgT.RenameSubModel, typeof(Collaboration_RenameSubModel) },
        { CollaborationMsgT.PartsOutSubModel, typeof(Collaboration_PartsOutSubModel) },
        { CollaborationMsgT.EditSubModel, typeof(Collaboration_EditSubModel) },
        { CollaborationMsgT.EditSubModelEnd, typeof(Collaboration_EditSubModelEnd) },
        { CollaborationMsgT.EditAssembly, typeof(Collaboration_EditAssembly) },
        { CollaborationMsgT.EndEditAssembly, typeof(Collaboration_EndEditAssembly) },
        { CollaborationMsgT.EditFlexibleElement, typeof(Collaboration_EditFlexibleElement) },
        { CollaborationMsgT.EndEditFlexibleElement, typeof(Collaboration_EndEditFlexibleElement) },
    };

    /// <summary>
    /// Json.NET writes this enum as its number by default, so both sides need the same order of
    /// CollaborationMsgT values.
    /// </summary>
    public CollaborationMsgT msgType;
    /// <summary>
    /// CollaborationWebClientHandler fills this with the local builder's id when it is null before
    /// sending.
    /// </summary>
    public string initiatorId;
    /// <summary>
    /// Numbers the messages of one sender, so a blocked one can be undone locally.
    /// </summary>
    public int msgUID;
    /// <summary>
    /// -1 when the host refused the change.
    /// </summary>
    public int state;

    /// <summary>
    /// Only the subclasses call this, each passing its own kind.
    /// </summary>
    protected Collaboration_MessageA(CollaborationMsgT msgType)
    {
        this.msgType = msgType;
    }

    public static byte[] toBytes(Collaboration_MessageA msg)
    {
        return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(msg));
    }

    public static Collaboration_MessageA toMessage(byte[] bytes)
    {
        // Input that is not valid JSON throws here, and JSON without msgType throws on the next
        // line.
        JObject json = JObject.Parse(Encoding.UTF8.GetString(bytes));
        // Example: a msgType of 3 is Chat, the fourth enum value, so the object is built as
        // Collaboration_Chat.
        var msgType = json["msgType"].ToObject<CollaborationMsgT>();
        // ToObject creates the subclass with its public parameterless constructor and then fills
        // the public fields from the JSON.
        return (Collaboration_MessageA)json.ToObject(s_types[msgType]);
    }
}

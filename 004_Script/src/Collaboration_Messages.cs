/*
 * Defines the payload classes of the Build Together messages and the data they carry, all as
 * public fields that Json.NET reads and writes. Each message class passes its own
 * CollaborationMsgT to the base constructor through a parameterless constructor, which
 * deserialization also uses. Bricks, steps and models are described by Collaboration_PartData,
 * Collaboration_StepData and Collaboration_ModelData, and transforms travel as
 * Collaboration_Matrix4x4. Model data inside a part or an assembly edit is nested as UTF-8 JSON
 * bytes through Collaboration_ModelDataBytes.
 */
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

// The payloads of the Build Together messages. Ids are uids: positive ones are given by the host,
// negative ones are a builder's own until the host answers with the host's.

public class Collaboration_Matrix4x4
{
    /// <summary>
    /// The fields are named by row and column as in Unity's Matrix4x4, where m03 is row 0, column
    /// 3.
    /// </summary>
    public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

    /// <summary>
    /// Json.NET uses this empty constructor when reading; the fields are then filled from the JSON.
    /// </summary>
    public Collaboration_Matrix4x4()
    {
    }

    /// <summary>
    /// Copies all sixteen elements, so getMatrix4x4 returns an equal matrix.
    /// </summary>
    public Collaboration_Matrix4x4(Matrix4x4 matrix)
    {
        m00 = matrix.m00; m01 = matrix.m01; m02 = matrix.m02; m03 = matrix.m03;
        m10 = matrix.m10; m11 = matrix.m11; m12 = matrix.m12; m13 = matrix.m13;
        m20 = matrix.m20; m21 = matrix.m21; m22 = matrix.m22; m23 = matrix.m23;
        m30 = matrix.m30; m31 = matrix.m31; m32 = matrix.m32; m33 = matrix.m33;
    }

    public Matrix4x4 getMatrix4x4()
    {
        // new Matrix4x4() starts with every element zero, and each one is overwritten below.
        var matrix = new Matrix4x4();
        matrix.m00 = m00; matrix.m01 = m01; matrix.m02 = m02; matrix.m03 = m03;
        matrix.m10 = m10; matrix.m11 = m11; matrix.m12 = m12; matrix.m13 = m13;
        matrix.m20 = m20; matrix.m21 = m21; matrix.m22 = m22; matrix.m23 = m23;
        matrix.m30 = m30; matrix.m31 = m31; matrix.m32 = m32; matrix.m33 = m33;
        return matrix;
    }
}

public class Collaboration_ModelData
{
    public int uid;
    public int luid;
    public string modelFileName;
    public string originalFileName;
    public Collaboration_StepData[] steps;
}

public class Collaboration_StepData
{
    public int uid;
    public int luid;
    public int parentModelGuid;
    public Collaboration_PartData[] subParts;
}

/// <summary>
/// A part; a submodel part carries its model, kept as bytes because models hold parts in turn.
/// </summary>
public class Collaboration_PartData
{
    public int uid;
    public int luid;
    /// <summary>
    /// Ties the part to its step by the step's uid.
    /// </summary>
    public int parentStepUid;
    public string partName;
    public int colorCode;
    public Collaboration_Matrix4x4 transformMatrix;
    public bool isSubModel;
    public bool IsCustomPart;
    public string customModelContents;
    public string customConnectivityContents;
    public string customColliderContents;
    /// <summary>
    /// Json.NET writes a byte array as a Base64 string, so the nested model travels as Base64 text
    /// inside the outer JSON and is parsed only when getModelData is called.
    /// </summary>
    public byte[] modelDataInBytes;

    /// <summary>
    /// Parses on every call and returns a new object each time, or null when no model was set.
    /// </summary>
    public Collaboration_ModelData getModelData()
    {
        return Collaboration_ModelDataBytes.Read(modelDataInBytes);
    }

    public void setModelData(Collaboration_ModelData modelData)
    {
        modelDataInBytes = Collaboration_ModelDataBytes.Write(modelData);
    }
}

public static class Collaboration_ModelDataBytes
{
    /// <summary>
    /// Null in gives null out in both directions, so a part with no model keeps modelDataInBytes
    /// null.
    /// </summary>
    public static byte[] Write(Collaboration_ModelData modelData)
    {
        return modelData == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(modelData));
    }

    public static Collaboration_ModelData Read(byte[] bytes)
    {
        // Throws when the bytes are not valid JSON for a model.
        return bytes == null ? null : JsonConvert.DeserializeObject<Collaboration_ModelData>(Encoding.UTF8.GetString(bytes));
    }
}

public class Collaboration_Connect : Collaboration_MessageA
{
    /// <summary>
    /// Carries only the base fields.
    /// </summary>
    public Collaboration_Connect() : base(CollaborationMsgT.Connect) { }
}

public class Collaboration_JoinABuilder : Collaboration_MessageA
{
    public string builderName;
    public string[] clientId;
    public string[] builderNameArray;

    public Collaboration_JoinABuilder() : base(CollaborationMsgT.JoinABuilder) { }
}

public class Collaboration_LeaveABuilder : Collaboration_MessageA
{
    public string builderId;

    public Collaboration_LeaveABuilder() : base(CollaborationMsgT.LeaveABuilder) { }
}

public class Collaboration_Chat : Collaboration_MessageA
{
    public string builderName;
    public string chatString;

    public Collaboration_Chat() : base(CollaborationMsgT.Chat) { }
}

public class Collaboration_SelectingBricks : Collaboration_MessageA
{
    public int[] guid;

    public Collaboration_SelectingBricks() : base(CollaborationMsgT.SelectingBricks) { }
}

public class Collaboration_LoadModel : Collaboration_MessageA
{
    public string contents;
    public string customPartsModelContents;
    public string customPartsConnContents;
    public string customPartsCollContents;
    /// <summary>
    /// Each model carries its own steps, and each step carries its parts.
    /// </summary>
    public Collaboration_ModelData[] modelDatas;

    public Collaboration_LoadModel() : base(CollaborationMsgT.LoadModel) { }
}

public class Collaboration_AddBricks : Collaboration_MessageA
{
    /// <summary>
    /// Each part names its own step through parentStepUid, so one message can add parts to several
    /// steps.
    /// </summary>
    public Collaboration_PartData[] parts;

    public Collaboration_AddBricks() : base(CollaborationMsgT.AddBricks) { }
}

public class Collaboration_DeleteBricks : Collaboration_MessageA
{
    public int[] uid;

    public Collaboration_DeleteBricks() : base(CollaborationMsgT.DeleteBricks) { }
}

public class Collaboration_InsertBrick : Collaboration_MessageA
{
    public Collaboration_PartData part;
    public int index;

    public Collaboration_InsertBrick() : base(CollaborationMsgT.InsertBrick) { }
}

public class Collaboration_InsertStep : Collaboration_MessageA
{
    public int uid;
    public int luid;
    /// <summary>
    /// Sends only the step's ids, its parent model and an index, not a Collaboration_StepData, so
    /// the new step carries no parts.
    /// </summary>
    public int parentModelUid;
    public int index;

    public Collaboration_InsertStep() : base(CollaborationMsgT.InsertStep) { }
}

public class Collaboration_DeleteSteps : Collaboration_MessageA
{
    public int[] uids;

    public Collaboration_DeleteSteps() : base(CollaborationMsgT.DeleteSteps) { }
}

public class Collaboration_MergeSteps : Collaboration_MessageA
{
    public int[] guid;

    public Collaboration_MergeSteps() : base(CollaborationMsgT.MergeSteps) { }
}

public class Collaboration_UpdateStepInfo : Collaboration_MessageA
{
    public int[] partGuids;
    public int stepGuid;

    public Collaboration_UpdateStepInfo() : base(CollaborationMsgT.UpdateStepInfo) { }
}

public class Collaboration_TransformUpdatedBricks : Collaboration_MessageA
{
    public int[] uids;
    /// <summary>
    /// The message carries two separate arrays, one of uids and one of transforms.
    /// </summary>
    public Collaboration_Matrix4x4[] newTransforms;

    public Collaboration_TransformUpdatedBricks() : base(CollaborationMsgT.TransformUpdatedBricks) { }
}

public class Collaboration_ChangeBricksColor : Collaboration_MessageA
{
    public int[] uids;
    /// <summary>
    /// One colour code applies to every uid listed.
    /// </summary>
    public int colorCode;

    public Collaboration_ChangeBricksColor() : base(CollaborationMsgT.ChangeBricksColor) { }
}

public class Collaboration_CreateSubModel : Collaboration_MessageA
{
    /// <summary>
    /// The new part is sent whole, including its nested model bytes.
    /// </summary>
    public Collaboration_PartData newPart;

    public Collaboration_CreateSubModel() : base(CollaborationMsgT.CreateSubModel) { }
}

public class Collaboration_LinkSubModel : Collaboration_MessageA
{
    public int partUid;
    public int newModelUid;
    public string newModelFileName;

    public Collaboration_LinkSubModel() : base(CollaborationMsgT.LinkSubModel) { }
}

public class Collaboration_UnLinkSubModel : Collaboration_MessageA
{
    public int partGuid;
    public Collaboration_ModelData newModelData;

    public Collaboration_UnLinkSubModel() : base(CollaborationMsgT.UnlinkSubModel) { }
}

public class Collaboration_RenameSubModel : Collaboration_MessageA
{
    public int modelGuid;
    public string newModelName;

    public Collaboration_RenameSubModel() : base(CollaborationMsgT.RenameSubModel) { }
}

public class Collaboration_PartsOutSubModel : Collaboration_MessageA
{
    public Collaboration_PartData targetPart;
    /// <summary>
    /// Carries the target part together with an array of steps and two flags.
    /// </summary>
    public Collaboration_StepData[] steps;
    public bool preserveSteps;
    public bool isReleaseRecursively;

    public Collaboration_PartsOutSubModel() : base(CollaborationMsgT.PartsOutSubModel) { }
}

public class Collaboration_EditSubModel : Collaboration_MessageA
{
    /// <summary>
    /// The submodel parts from the top down to the one being edited.
    /// </summary>
    public int[] guids;

    public Collaboration_EditSubModel() : base(CollaborationMsgT.EditSubModel) { }
}

public class Collaboration_EditSubModelEnd : Collaboration_MessageA
{
    /// <summary>
    /// Carries only the base fields.
    /// </summary>
    public Collaboration_EditSubModelEnd() : base(CollaborationMsgT.EditSubModelEnd) { }
}

public class Collaboration_EditAssembly : Collaboration_MessageA
{
    public int uid;
    public int luid;
    /// <summary>
    /// Nested in the same way as Collaboration_PartData, as UTF-8 JSON bytes written and read
    /// through Collaboration_ModelDataBytes.
    /// </summary>
    public byte[] modelDataInBytes;

    public Collaboration_ModelData getModelData()
    {
        return Collaboration_ModelDataBytes.Read(modelDataInBytes);
    }

    public void setModelData(Collaboration_ModelData modelData)
    {
        modelDataInBytes = Collaboration_ModelDataBytes.Write(modelData);
    }

    public Collaboration_EditAssembly() : base(CollaborationMsgT.EditAssembly) { }
}

public class Collaboration_EndEditAssembly : Collaboration_MessageA
{
    /// <summary>
    /// Carries only the base fields.
    /// </summary>
    public Collaboration_EndEditAssembly() : base(CollaborationMsgT.EndEditAssembly) { }
}

public class Collaboration_EditFlexibleElement : Collaboration_MessageA
{
    /// <summary>
    /// Names only the element being edited.
    /// </summary>
    public int uid;

    public Collaboration_EditFlexibleElement() : base(CollaborationMsgT.EditFlexibleElement) { }
}

public class Collaboration_EndEditFlexibleElement : Collaboration_MessageA
{
    public int uid;
    public int luid;
    /// <summary>
    /// The flexible element's models as LDraw text.
    /// </summary>
    public string modelData;

    /// <summary>
    /// The model travels as text, unlike the byte-nested model data of the other messages.
    /// </summary>
    public Collaboration_EndEditFlexibleElement() : base(CollaborationMsgT.EndEditFlexibleElement) { }
}

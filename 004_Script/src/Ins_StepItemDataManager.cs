using System.Collections.Generic;
using Script.Services;

/// <summary>
/// Keeps one Ins_StepItemData per serialized step of the loaded file, whether the step sits on a page,
/// in a callout or nowhere yet, and the steps of the file in instruction order: a submodel's steps
/// come before the step that places it.
/// </summary>
public class Ins_StepItemDataManager
{
    private static Ins_StepItemDataManager s_instance;

    private Dictionary<Ins_SerializedLDrawStep, Ins_StepItemData> m_stepItemDataDic = new Dictionary<Ins_SerializedLDrawStep, Ins_StepItemData>();
    private BelleMex m_belleMex;

    /// <summary>
    /// Made on first use; it rebuilds itself whenever BelleMex finishes opening a model.
    /// </summary>
    public static Ins_StepItemDataManager Instance
    {
        get
        {
            if (s_instance == null)
                s_instance = new Ins_StepItemDataManager();
            if (BelleMex.Instance != null && BelleMex.Instance != s_instance.m_belleMex)
            {
                s_instance.m_belleMex = BelleMex.Instance;
                s_instance.m_belleMex.onCompleteOpenModel += () => s_instance.RebuildOnModelOpen();
            }
            return s_instance;
        }
    }

    public List<Ins_SerializedLDrawStep> SerializedStepList { get; private set; } = new List<Ins_SerializedLDrawStep>();

    public List<Ins_SerializedLDrawStep> SerializeSteps2(LDrawFile ldrawFile, LDrawModel model)
    {
        var list = new List<Ins_SerializedLDrawStep>();
        SerializeModel(model, new List<LDrawPart>(), 1, list);
        for (int i = 0; i < list.Count; i++)
            list[i].Index = i;
        return list;
    }

    /// <summary>
    /// The same submodel placed several times in one step is given once, with the count as its
    /// multiplier.
    /// </summary>
    private void SerializeModel(LDrawModel model, List<LDrawPart> accessPath, int multiplier, List<Ins_SerializedLDrawStep> list)
    {
        foreach (var step in model.Steps)
        {
            var firstParts = new List<LDrawPart>();
            var counts = new Dictionary<LDrawModel, int>();
            foreach (var part in step.SubParts)
            {
                if (part.Model == null || !part.Model.IsUserLevelSubModel)
                    continue;
                counts.TryGetValue(part.Model, out int count);
                if (count == 0)
                    firstParts.Add(part);
                counts[part.Model] = count + 1;
            }
            foreach (var part in firstParts)
            {
                accessPath.Add(part);
                SerializeModel(part.Model, accessPath, counts[part.Model], list);
                accessPath.RemoveAt(accessPath.Count - 1);
            }
            list.Add(new Ins_SerializedLDrawStep(step, accessPath, true) { SubModelPreviewMultiplier = multiplier });
        }
    }

    /// <summary>
    /// Never null: a step seen for the first time gets new data.
    /// </summary>
    public Ins_StepItemData GetStepItemData(Ins_SerializedLDrawStep serializedStep)
    {
        if (!m_stepItemDataDic.TryGetValue(serializedStep, out var data))
        {
            data = new Ins_StepItemData();
            data.SerializedStep = serializedStep;
        }
        return data;
    }

    /// <summary>
    /// Called by Ins_StepItemData when its serialized step is set.
    /// </summary>
    public void Register(Ins_StepItemData data)
    {
        m_stepItemDataDic[data.SerializedStep] = data;
    }

    /// <summary>
    /// Serializes the file's steps (unless given) and binds the step data of its pages and callouts
    /// to them: data read from a file knows only its step's index. Data of other steps still in the
    /// list is kept.
    /// </summary>
    public void Rebuild(LDrawFile ldrawFile, List<Ins_SerializedLDrawStep> serializedStepList = null)
    {
        SerializedStepList = serializedStepList ?? SerializeSteps2(ldrawFile, ldrawFile.SubModels[0]);
        var oldDic = m_stepItemDataDic;
        m_stepItemDataDic = new Dictionary<Ins_SerializedLDrawStep, Ins_StepItemData>();
        var lookup = new Dictionary<Ins_SerializedLDrawStep, Ins_SerializedLDrawStep>();
        foreach (var serializedStep in SerializedStepList)
            lookup[serializedStep] = serializedStep;

        if (ldrawFile.InsData != null)
        {
            foreach (var page in ldrawFile.InsData.PageDataList)
            {
                foreach (var slot in page.SlotDataList)
                {
                    if (slot.StepItemData == null)
                        continue;
                    Bind(slot.StepItemData, lookup);
                    foreach (var callout in slot.StepItemData.GetCallouts())
                    {
                        foreach (var step in callout.GetCalloutSteps())
                            Bind(step, lookup);
                    }
                }
            }
        }
        foreach (var serializedStep in SerializedStepList)
        {
            if (!m_stepItemDataDic.ContainsKey(serializedStep) && oldDic.TryGetValue(serializedStep, out var data))
                data.SerializedStep = serializedStep;
        }
    }

    private void Bind(Ins_StepItemData data, Dictionary<Ins_SerializedLDrawStep, Ins_SerializedLDrawStep> lookup)
    {
        Ins_SerializedLDrawStep serializedStep = null;
        if (data.SerializedStep != null)
            lookup.TryGetValue(data.SerializedStep, out serializedStep);
        else if (data.SerializedStepIndex >= 0 && data.SerializedStepIndex < SerializedStepList.Count)
            serializedStep = SerializedStepList[data.SerializedStepIndex];
        if (serializedStep != null && !m_stepItemDataDic.ContainsKey(serializedStep))
            data.SerializedStep = serializedStep;
    }

    /// <summary>
    /// Drops all step data and binds again to the file (the loaded file when none is given).
    /// </summary>
    public void RebuildOnModelOpen(LDrawFile ldrawFile = null)
    {
        ldrawFile = ldrawFile ?? LoadedFileService.Instance?.LoadedFile;
        m_stepItemDataDic.Clear();
        if (ldrawFile != null)
            Rebuild(ldrawFile);
    }

    /// <summary>
    /// The steps of the submodel placement the callout root begins are plain steps again.
    /// </summary>
    public void RemoveCalloutRoot(Ins_SerializedLDrawStep calloutRoot)
    {
        foreach (var kv in m_stepItemDataDic)
        {
            if (kv.Key.IsAccessPathSame(calloutRoot))
                kv.Value.IsStepInCallOut = false;
        }
    }
}

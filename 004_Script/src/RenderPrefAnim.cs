/// <summary>
/// Preferences of animated renders: whether the model is built up part by part, and in which
/// order.
/// </summary>
public class RenderPrefAnim : KeyValuePreferences
{
    /// <summary>
    /// Saved as its int value, so reordering members changes what existing saved values mean.
    /// </summary>
    public enum BuildingSeqT
    {
        ShowBySteps,
        AutoGenerate
    }

    /// <summary>
    /// Member names, through ToString, are the stored keys.
    /// </summary>
    enum RenderPrefAnimType
    {
        IsShowBuildingSeq,
        BuildingSeqType,
    }

    private bool m_isShowBuildingSeq;
    public bool IsShowBuildingSeq
    {
        get { return m_isShowBuildingSeq; }
        set
        {
            m_isShowBuildingSeq = value;
            SetPlayerPrefBool(RenderPrefAnimType.IsShowBuildingSeq.ToString(), value);
        }
    }

    private BuildingSeqT m_buildingSeqType;
    public BuildingSeqT BuildingSeqType
    {
        get { return m_buildingSeqType; }
        set
        {
            m_buildingSeqType = value;
            SetPlayerPrefInt(RenderPrefAnimType.BuildingSeqType.ToString(), (int)value);
        }
    }

    /// <summary>
    /// Passes the fixed key "RenderAnim" to the base, whereas RenderPref takes its key from its
    /// caller. Unsaved settings read as false and ShowBySteps.
    /// </summary>
    public RenderPrefAnim()
        : base("RenderAnim")
    {
        m_isShowBuildingSeq = GetPlayerPrefBool(RenderPrefAnimType.IsShowBuildingSeq.ToString(), false);
        m_buildingSeqType = (BuildingSeqT)GetPlayerPrefInt(RenderPrefAnimType.BuildingSeqType.ToString(), (int)BuildingSeqT.ShowBySteps);
    }

    /// <summary>
    /// Writes both current values again under their keys; these are the same writes the setters
    /// make on each change.
    /// </summary>
    public void flush()
    {
        SetPlayerPrefBool(RenderPrefAnimType.IsShowBuildingSeq.ToString(), m_isShowBuildingSeq);
        SetPlayerPrefInt(RenderPrefAnimType.BuildingSeqType.ToString(), (int)m_buildingSeqType);
    }
}

/// <summary>
/// The kinds of flexible parts, as the part definitions name them.
/// </summary>
public enum FlexiblePartType
{
    None,
    Chain,
    Chain_Short,
    Hose,
    Hose_3mm,
    Hose_2mm_Tab,
    Hose_Tab,
    String,
    SoftAxle,
}

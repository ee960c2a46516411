/// <summary>
/// Nine rope kinds numbered 0 to 8, from Rope through SoftAxle.
/// </summary>
public enum MegaRopeType
{
    Rope,
    Chain,
    Hose,
    Hose_Tab,
    Hose_2mm_Tab,
    Hose_3mm,
    Hose_Narrow,
    Object,
    SoftAxle
}

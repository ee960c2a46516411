/// <summary>
/// None is 0; the six signed axis directions are 1 to 6.
/// </summary>
public enum NormalDirectionT
{
    None,
    XPlus,
    XMinus,
    YPlus,
    YMinus,
    ZPlus,
    ZMinus
}

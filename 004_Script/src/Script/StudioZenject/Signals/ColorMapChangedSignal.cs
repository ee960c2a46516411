namespace Script.StudioZenject.Signals
{
    /// <summary>
    /// 색상 매핑이 변경될 때 호출하는 시그널
    /// </summary>
    public class ColorMapChangedSignal
    {
    }
}

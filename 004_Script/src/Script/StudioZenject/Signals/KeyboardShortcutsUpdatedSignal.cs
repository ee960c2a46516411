namespace Script.StudioZenject.Signals
{
    /// <summary>
    /// 키보드 단축키가 업데이트될 때 호출해주는 시그널
    /// </summary>
    public class KeyboardShortcutsUpdatedSignal
    {
    }
}

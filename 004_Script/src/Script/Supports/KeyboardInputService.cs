using Studio.Connectivity;

namespace Script.Supports
{
    /// <summary>
    /// Editor keyboard input service for various purposes.
    /// </summary>
    public class KeyboardInputService : IConnectivityInput
    {
        public bool IsShiftPressed() => KeyboardShortCutManager.IsShift;
        public bool IsCmdPressed() => KeyboardShortCutManager.IsCommand;

        public bool IsCtrlPressed() => KeyboardShortCutManager.IsCtrl;
    }
}

/// <summary>
/// Two extension predicates sort KeyboardShortcutItemT values into fixed sets, each by a switch
/// that returns true for the listed values and false otherwise. The menubar set is a subset of the
/// static set: it leaves out Escape, Delete and Developer_Command_1.
/// </summary>
public static class KeyboardShortCutExtenstions
{
    public static bool IsStaticShortcut(this KeyboardShortcutItemT shortcut) {
        switch (shortcut) {
            // None is listed, so an unassigned shortcut counts as static.
            case KeyboardShortcutItemT.None: return true;
            case KeyboardShortcutItemT.Escape: return true;
            case KeyboardShortcutItemT.New: return true;
            case KeyboardShortcutItemT.Open: return true;
            case KeyboardShortcutItemT.Save: return true;
            case KeyboardShortcutItemT.SaveAs: return true;
            case KeyboardShortcutItemT.Quit: return true;
            case KeyboardShortcutItemT.Undo: return true;
            case KeyboardShortcutItemT.Redo: return true;
            case KeyboardShortcutItemT.Cut: return true;
            case KeyboardShortcutItemT.Copy: return true;
            case KeyboardShortcutItemT.Delete: return true;
            case KeyboardShortcutItemT.Paste: return true;
            case KeyboardShortcutItemT.EnterFullScreen: return true;
            case KeyboardShortcutItemT.Developer_Command_1: return true;
        }

        // Any unlisted value, including an integer cast to the enum outside its defined members,
        // falls through to false.
        return false;
    }
    
    /// <summary>
    /// A value added here but not to IsStaticShortcut would break the subset relation between the
    /// two sets.
    /// </summary>
    public static bool IsHandledBySystemMenubar(this KeyboardShortcutItemT shortcut) {
        switch (shortcut) {
            case KeyboardShortcutItemT.None: return true;
            case KeyboardShortcutItemT.New: return true;
            case KeyboardShortcutItemT.Open: return true;
            case KeyboardShortcutItemT.Save: return true;
            case KeyboardShortcutItemT.SaveAs: return true;
            case KeyboardShortcutItemT.Quit: return true;
            case KeyboardShortcutItemT.Undo: return true;
            case KeyboardShortcutItemT.Redo: return true;
            case KeyboardShortcutItemT.Cut: return true;
            case KeyboardShortcutItemT.Copy: return true;
            case KeyboardShortcutItemT.Paste: return true;
            case KeyboardShortcutItemT.EnterFullScreen: return true;
        }

        // Escape, for example, reaches this line and returns false, although IsStaticShortcut
        // returns true for it.
        return false;
    }
}

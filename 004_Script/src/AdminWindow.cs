using UnityEngine;

/// <summary>
/// The administrators' tool window of the tool bar; one is open at a time, and close or Escape
/// ends it.
/// </summary>
public class AdminWindow : MonoBehaviour
{
    public static AdminWindow current;

    [SerializeField] UIEventListener eventListenerClose;

    public static AdminWindow Instantiate()
    {
        if (current == null) current = YesNoWindow.OpenWindow<AdminWindow>("UI Elements/AdminWindow");
        return current;
    }

    void Start()
    {
        if (eventListenerClose != null) eventListenerClose.onClick += obj => Close();
    }

    void OnKey(KeyCode key)
    {
        if (key == KeyCode.Escape) Close();
    }

    void Close()
    {
        current = null;
        YesNoWindow.CloseWindow(gameObject);
    }
}

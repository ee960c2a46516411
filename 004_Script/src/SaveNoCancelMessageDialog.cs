/*
 * Shows a three-way save prompt through YesNoWindow and turns each way of leaving it into one
 * callback. The two submit buttons pass the save choice to onSubmit, while the cancel button, the
 * close control and Escape call onCancel with false. The window is closed before either callback
 * runs.
 */
using UnityEngine;

/// <summary>
/// Asks whether to save changes: Save and Don't Save report true and false to onSubmit; Cancel,
/// close and Escape report false to onCancel.
/// </summary>
public class SaveNoCancelMessageDialog : MonoBehaviour
{
    public delegate void BoolDelegate(bool value);

    public BoolDelegate onSubmit;
    public BoolDelegate onCancel;
    [SerializeField] UILabel labelMsg;
    [SerializeField] UIButton buttonSave;
    [SerializeField] UIButton buttonNo;
    [SerializeField] UIButton buttonCancel;
    [SerializeField] UIEventListener eventListenerClose;

    public static SaveNoCancelMessageDialog Instantiate()
    {
        return YesNoWindow.OpenWindow<SaveNoCancelMessageDialog>("UI Elements/SaveNoCancelMessageDialog");
    }

    public string Text
    {
        set => YesNoWindow.SetText(labelMsg, value);
    }

    void Start()
    {
        // Each button and the close control is optional; any that is left unassigned is skipped,
        // and that way of leaving is then not offered.
        if (buttonSave != null) EventDelegate.Add(buttonSave.onClick, () => Submit(true));
        if (buttonNo != null) EventDelegate.Add(buttonNo.onClick, () => Submit(false));
        if (buttonCancel != null) EventDelegate.Add(buttonCancel.onClick, Cancel);
        if (eventListenerClose != null) eventListenerClose.onClick += obj => Cancel();
    }

    void OnKey(KeyCode key)
    {
        if (key == KeyCode.Escape) Cancel();
    }

    void Submit(bool isSave)
    {
        YesNoWindow.CloseWindow(gameObject);
        onSubmit?.Invoke(isSave);
    }

    void Cancel()
    {
        YesNoWindow.CloseWindow(gameObject);
        // onCancel always receives false, which lets it share the BoolDelegate type with onSubmit.
        onCancel?.Invoke(false);
    }
}

using UnityEngine;

/// <summary>
/// Invites the user to the satisfaction survey on exit: Okay and No Thanks report true and false
/// to onSubmit; close and Escape call onCancel.
/// </summary>
public class NPSSurveyInvitationWindow : MonoBehaviour
{
    public delegate void BoolDelegate(bool value);
    public delegate void VoidDelegate();

    public BoolDelegate onSubmit;
    public VoidDelegate onCancel;
    [SerializeField] UIButton buttonOkay;
    [SerializeField] UIButton buttonNo;
    [SerializeField] UIEventListener eventListenerClose;

    public static NPSSurveyInvitationWindow Instantiate()
    {
        return YesNoWindow.OpenWindow<NPSSurveyInvitationWindow>("UI Elements/NPSSurveyInvitationWindow");
    }

    void Start()
    {
        if (buttonOkay != null) EventDelegate.Add(buttonOkay.onClick, () => Submit(true));
        if (buttonNo != null) EventDelegate.Add(buttonNo.onClick, () => Submit(false));
        if (eventListenerClose != null) eventListenerClose.onClick += obj => Cancel();
    }

    void OnKey(KeyCode key)
    {
        if (key == KeyCode.Escape) Cancel();
    }

    void Submit(bool isOkay)
    {
        YesNoWindow.CloseWindow(gameObject);
        onSubmit?.Invoke(isOkay);
    }

    void Cancel()
    {
        YesNoWindow.CloseWindow(gameObject);
        onCancel?.Invoke();
    }
}

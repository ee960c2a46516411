/*
 * Builds a modal yes/no window from a Resources prefab and tears it down. OpenWindow parents the
 * prefab under the PanelForOverlay object, adds the PopUpMessage tag filter to UICamera and shows
 * the shadow. CloseWindow undoes those three steps, so a window opened this way should be closed
 * through it to lift the filter and the shadow. Start wires the buttons and the close listener,
 * and OnKey wires Escape, to Submit or Cancel. Each of these closes the window before it invokes
 * the callback.
 */
using System;
using UnityEngine;

/// <summary>
/// Modal question with Yes and No buttons: OnSubmit gets the answer, OnCancel fires on close or
/// Escape. Positive or Negative tints the confirm button.
/// </summary>
public class YesNoWindow : MonoBehaviour
{
    public enum ButtonType { Normal, Positive, Negative }

    public Action<bool> OnSubmit;
    public Action OnCancel;
    [SerializeField] UILabel labelTitle;
    [SerializeField] UILabel labelMsg;
    [SerializeField] UILabel labelYes;
    [SerializeField] UILabel labelNo;
    [SerializeField] UIButton buttonYes;
    [SerializeField] UIButton buttonNo;
    [SerializeField] UIEventListener eventListenerClose;

    /// <summary>
    /// Null button texts keep the prefab's own labels.
    /// </summary>
    public static YesNoWindow Instantiate(string msg, string title, string yesText = null, string noText = null, ButtonType confirmButtonType = ButtonType.Normal)
    {
        YesNoWindow window = OpenWindow<YesNoWindow>("UI Elements/YesNoWindow");
        SetText(window.labelMsg, msg);
        SetText(window.labelTitle, title);
        SetText(window.labelYes, yesText);
        SetText(window.labelNo, noText);
        UIWidget confirm = window.buttonYes != null ? window.buttonYes.GetComponent<UIWidget>() : null;
        // Normal keeps the prefab's own color. Positive tints the confirm button blue and Negative
        // tints it red.
        if (confirm != null && confirmButtonType != ButtonType.Normal)
            confirm.color = confirmButtonType == ButtonType.Positive ? new Color(0.2f, 0.6f, 1f) : new Color(0.9f, 0.25f, 0.2f);
        return window;
    }

    /// <summary>
    /// Puts a window prefab under PanelForOverlay, blocks the input behind it and shows the shadow.
    /// </summary>
    internal static T OpenWindow<T>(string resourcePath) where T : Component
    {
        GameObject overlay = GameObject.Find("PanelForOverlay");
        // When no PanelForOverlay object exists, the window is created at the root. Scale and
        // position are reset after parenting so the window sits at its parent's origin at scale
        // one.
        GameObject obj = Instantiate(Resources.Load(resourcePath), overlay != null ? overlay.transform : null) as GameObject;
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = Vector3.zero;
        // Paired with the Remove in CloseWindow. Each open adds the tag and each close removes it.
        UICamera.filterEventNotifyByTag.Add("PopUpMessage");
        PanelForOverlay.ShowShadow();
        return obj.GetComponent<T>();
    }

    internal static void CloseWindow(GameObject window)
    {
        UICamera.filterEventNotifyByTag.Remove("PopUpMessage");
        PanelForOverlay.HideShadow();
        Destroy(window);
    }

    internal static void SetText(UILabel label, string text)
    {
        if (label != null && text != null) label.text = text;
    }

    void Start()
    {
        // Both buttons lead to Submit and the close listener leads to Cancel. References left
        // empty in the prefab are skipped.
        if (buttonYes != null) EventDelegate.Add(buttonYes.onClick, () => Submit(true));
        if (buttonNo != null) EventDelegate.Add(buttonNo.onClick, () => Submit(false));
        if (eventListenerClose != null) eventListenerClose.onClick += obj => Cancel();
    }

    void OnKey(KeyCode key)
    {
        if (key == KeyCode.Escape) Cancel();
    }

    void Submit(bool isYes)
    {
        // The window is destroyed and the input filter lifted before the callback runs. A callback
        // that opens another window therefore adds its filter after this one's has been removed.
        CloseWindow(gameObject);
        OnSubmit?.Invoke(isYes);
    }

    void Cancel()
    {
        CloseWindow(gameObject);
        OnCancel?.Invoke();
    }
}

using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class OverlayShadowPanel: MonoBehaviour
{
    [SerializeField] private UIEventListener eventListenerShadow;

    /// <summary>
    /// Background sprite color when shadow color is enabled.
    /// </summary>
    [SerializeField, Tooltip("Background sprite color when shadow color is enabled.")]
    private Color shadowColor;

    [SerializeField] private UIPanel uiPanel;
    [SerializeField] private UISprite shadow;

    /// <summary>
    /// Invoked when background shadow panel is tap/clicked.
    /// Generally, use this to close the dialog UI Window related due to tapping/clicking the overlay shadow panel.
    /// </summary>
    public Action OnClicked;

    /// <summary>
    /// Game Object Reference for Overlay Shadow Panel.
    /// </summary>
    private GameObject _shadowGameObject;

    #region Unity Events
    protected void Awake()
    {
        _shadowGameObject = shadow.transform.gameObject;
    }

    private void Start()
    {
        eventListenerShadow.onClick += obj =>
        {
            OnClicked?.Invoke();
        };

        UpdateAnchorsOnLateUpdate().Forget();
    }
    #endregion

    private async UniTaskVoid UpdateAnchorsOnLateUpdate()
    {
        await UniTask.NextFrame();

        if (!uiPanel) return;

        uiPanel.UpdateAnchors();
        shadow.UpdateAnchors();
    }

    private void SetDepth(int depth)
    {
        if (uiPanel != null)
            uiPanel.depth = depth;
    }

    public void Hide()
    {
        _shadowGameObject.SetActive(false);
    }

    public void Show(int depth = 10000, string tag = null, bool enableShadowColor = false)
    {
        SetDepth(depth);

        if (!string.IsNullOrEmpty(tag)) _shadowGameObject.tag = tag;

        if (enableShadowColor) shadow.color = shadowColor;
        
        _shadowGameObject.SetActive(true);
    }
}

using Script.UI_Script;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a stack of overlay shadow panels made from a prefab under this object, so overlays can be
/// layered. Show creates, anchors, pushes and shows a panel. Hide removes only the most recent one,
/// and HideAll removes them all. Current points to the live instance between Awake and OnDestroy.
/// </summary>
public class OverlayShadowPanelRoot: MonoBehaviour, IShadowRoot
{
    public static OverlayShadowPanelRoot Current;

    [SerializeField] private GameObject shadowOverlayPanelPrefab;

    private Stack<OverlayShadowPanel> _populatedOverlayShadowPanelStack = new Stack<OverlayShadowPanel>();

    /// <summary>
    /// True while at least one Show has not yet been matched by Hide or HideAll.
    /// </summary>
    public bool HasAtLeastOneOverlayShadowPanel => _populatedOverlayShadowPanelStack.Count > 0;

    void Awake()
    {
        Current = this;
    }

    void OnDestroy()
    {
        Current = null;
    }

    public OverlayShadowPanel Show(int depth = 10000, string tag = null, bool enableShadowColor = false)
    {
        var go = Instantiate(shadowOverlayPanelPrefab, transform);
        var panel = go.GetComponent<OverlayShadowPanel>();
        // Anchored to this root so the shadow spans its area.
        panel.GetComponent<UIPanel>().SetAnchor(transform);
        _populatedOverlayShadowPanelStack.Push(panel);
        panel.Show(depth, tag, enableShadowColor);

        return panel;
    }

    public void Hide()
    {
        // Last in, first out, so each Hide closes the shadow of the most recent Show; on an empty
        // stack it does nothing.
        if (_populatedOverlayShadowPanelStack.TryPop(out var panel))
        {
            panel.Hide();
            Destroy(panel.gameObject);
        }
    }

    public void HideAll()
    {
        // Pops until TryPop fails, which leaves the stack empty.
        while (true)
        {
            if (!_populatedOverlayShadowPanelStack.TryPop(out var panel))
                break;
            panel.Hide();
            Destroy(panel.gameObject);
        }
    }
}

using System.Collections.Generic;
using Script.UI_Script.Viewport;
using UnityEngine;

/// <summary>
/// Keeps UI events from everything but the tutorial panel and the viewports while it exists: the
/// guard tags the viewports for the event filter and puts their old tags back when destroyed.
/// </summary>
public class Tutorial_EventGuard : MonoBehaviour
{
    private static readonly List<Tutorial_EventGuard> s_guards = new List<Tutorial_EventGuard>();

    private readonly Dictionary<GameObject, string> m_oldTags = new Dictionary<GameObject, string>();

    /// <summary>
    /// Blocks all UI except the scene in the viewports.
    /// </summary>
    public static void BlockAllWOScene()
    {
        var guard = new GameObject("Tutorial_EventGuard").AddComponent<Tutorial_EventGuard>();
        foreach (Viewport viewport in ViewportsManager.Instance.ViewportList)
        {
            if (!guard.m_oldTags.ContainsKey(viewport.gameObject))
                guard.m_oldTags.Add(viewport.gameObject, viewport.gameObject.tag);
            viewport.gameObject.tag = Tutorial_Mission.k_EventTag;
        }
        UICamera.filterEventNotifyByTag.Add(Tutorial_Mission.k_EventTag);
        s_guards.Add(guard);
    }

    public static void DestroyAll()
    {
        // Newest first, so a viewport guarded twice ends with its first tag.
        for (int i = s_guards.Count - 1; i >= 0; i--)
        {
            Tutorial_EventGuard guard = s_guards[i];
            foreach (var pair in guard.m_oldTags)
            {
                if (pair.Key != null)
                    pair.Key.tag = pair.Value;
            }
            UICamera.filterEventNotifyByTag.Remove(Tutorial_Mission.k_EventTag);
            Destroy(guard.gameObject);
        }
        s_guards.Clear();
    }
}

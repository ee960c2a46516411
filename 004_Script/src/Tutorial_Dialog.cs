using UnityEngine;

/// <summary>
/// Creates a tutorial dialog from its prefab under PanelForOverlay, where the event guard lets it
/// take events.
/// </summary>
public static class Tutorial_Dialog
{
    public static T Create<T>(string path) where T : Component
    {
        GameObject panelForOverlay = GameObject.Find("PanelForOverlay");
        GameObject go = panelForOverlay == null
            ? Object.Instantiate(Resources.Load(path)) as GameObject
            : Object.Instantiate(Resources.Load(path), panelForOverlay.transform) as GameObject;
        go.tag = Tutorial_Mission.k_EventTag;
        return go.GetComponent<T>();
    }
}

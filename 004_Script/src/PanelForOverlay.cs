/*
 * Shows and hides shadow sprites stretched over a UI panel. ShowShadow instantiates the shadow
 * prefab, anchors it to the panel's edges and queues it. HideShadow destroys the oldest queued
 * shadow. Both calls do nothing until an instance has run Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Panel for overlay shadow
public class PanelForOverlay : MonoBehaviour
{
    /// <summary>
    /// Set in Start and cleared in OnDestroy. The static calls act on this instance.
    /// </summary>
    public static PanelForOverlay Current;

    public static GameObject Prefab_Shadow;

    Queue<GameObject> m_GameObjectQueue_shadows;

    void Start()
    {
        Current = this;
        m_GameObjectQueue_shadows = new Queue<GameObject>();
        if (Prefab_Shadow == null)
        {
            // Loaded once and kept across instances.
            Prefab_Shadow = Resources.Load("UI Elements/shadow") as GameObject;
        }
    }

    void OnDestroy()
    {
        Current = null;
    }

    /// <summary>
    /// Reflects only the last call. After two Shows and one Hide it reads false even though one
    /// shadow remains.
    /// </summary>
    public static bool IsShowingShadow { get; set; }

    public static void ShowShadow()
    {
        if (Current == null)
        {
            return;
        }
        if (Prefab_Shadow != null)
        {
            GameObject gameObject = Instantiate(Prefab_Shadow);
            gameObject.transform.SetParent(Current.transform);
            gameObject.transform.localScale = Vector3.one;
            UISprite uiSprite = gameObject.GetComponent<UISprite>();
            // Setting every anchor to the panel with zero offsets stretches the sprite over the
            // whole panel.
            uiSprite.leftAnchor.target = uiSprite.rightAnchor.target = uiSprite.topAnchor.target = uiSprite.bottomAnchor.target = Current.transform;
            uiSprite.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
            uiSprite.rightAnchor.absolute = uiSprite.leftAnchor.absolute = 0;
            uiSprite.topAnchor.absolute = uiSprite.bottomAnchor.absolute = 0;
            Current.m_GameObjectQueue_shadows.Enqueue(gameObject);
        }
        IsShowingShadow = true;
    }

    public static void HideShadow()
    {
        if (Current == null)
        {
            return;
        }
        if (Current.m_GameObjectQueue_shadows.Count != 0)
        {
            // FIFO order: the oldest shadow is removed first.
            Destroy(Current.m_GameObjectQueue_shadows.Dequeue());
        }
        IsShowingShadow = false;
    }
}

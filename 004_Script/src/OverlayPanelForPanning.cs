/*
 * Turns the NGUI listener's scroll, drag, hover and press callbacks into plain C# events that drop
 * the sender object, and lets callers toggle a serialized target object and reach the popup list
 * root.
 */
using System;
using UnityEngine;

public class OverlayPanelForPanning : MonoBehaviour
{
    [SerializeField] private GameObject _gameObject;
    [SerializeField] private UIEventListener _uiEventListener;
    [SerializeField] private SBPopupListRoot _sbPopupListRoot;
    
    public event Action<float> onScroll;
    public event Action<Vector2> onDrag;
    public event Action<bool> onHover;
    public event Action<bool> onPress;

    public SBPopupListRoot PopupListRoot { get => _sbPopupListRoot; }

    public void SetActive(bool value)
    {
        _gameObject.SetActive(value);
    }

    void Start()
    {
       // Handlers are attached once in Start. Each forwards only when it has subscribers.
       _uiEventListener.onScroll += ((go, delta) => onScroll?.Invoke(delta));
       _uiEventListener.onDrag += ((go, delta) => onDrag?.Invoke(delta));
       _uiEventListener.onHover += ((go, isOver) => onHover?.Invoke(isOver));
       _uiEventListener.onPress += ((go, isDown) => onPress?.Invoke(isDown));
    }
}

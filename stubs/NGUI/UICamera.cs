// Stand-in for NGUI: UICamera keeps the event state and delivers events that code raises through Notify; nothing is ray-cast.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public enum ControlScheme { Mouse, Touch, Controller }

    public class MouseOrTouch
    {
        public GameObject current;
        public GameObject pressed;
        public GameObject dragged;
    }

    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void FloatDelegate(GameObject go, float delta);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void KeyCodeDelegate(GameObject go, KeyCode key);
    public delegate void MoveDelegate(Vector2 delta);

    public static BetterList<UICamera> list = new BetterList<UICamera>();
    public static UICamera current;
    public static ControlScheme currentScheme = ControlScheme.Mouse;
    public static int currentTouchID = -100;
    public static MouseOrTouch currentTouch;
    public static GameObject hoveredObject;
    public static bool isDragging;
    public static bool ignoreAllEvents;
    public static Vector3 lastWorldPosition;
    public static RaycastHit lastHit;
    // While not empty, events reach only objects under one carrying one of these tags (a modal dialog is up).
    public static List<string> filterEventNotifyByTag = new List<string>();

    public static VoidDelegate onClick;
    public static BoolDelegate onHover;
    public static BoolDelegate onPress;
    public static FloatDelegate onScroll;
    public static KeyCodeDelegate onKey;
    public static MoveDelegate onMouseMove;
    public static Action onScreenResize;
    public static Action OnPreUpdate;

    public float tooltipDelay = 1f;
    public int LastPressedFrameCount = -1;

    static readonly MouseOrTouch mMouse = new MouseOrTouch();
    static GameObject mSelected;
    static Vector2 mLastMouse;
    static Vector2 mLastScreen;

    public Camera cachedCamera => GetComponent<Camera>();

    public static Camera mainCamera => list.size > 0 ? list[0].cachedCamera : null;

    public static Camera currentCamera => current != null ? current.cachedCamera : mainCamera;

    public static bool IsPopUpDialogDisplaying => filterEventNotifyByTag.Count > 0;

    public static bool IsPressed(GameObject go)
    {
        // Only the single mouse record is checked. NGUI's IsPressed also looks at each mouse
        // button, each touch and the controller.
        return go != null && mMouse.pressed == go;
    }

    public static GameObject selectedObject
    {
        get => mSelected;
        set
        {
            if (mSelected == value) return;
            GameObject old = mSelected;
            mSelected = value;
            if (old != null) Notify(old, "OnSelect", false);
            if (value != null) Notify(value, "OnSelect", true);
        }
    }

    // Raises an event on an object: the matching static handler runs, then the object's components get the message.
    public static void Notify(GameObject go, string funcName, object obj)
    {
        // NGUI's Notify only sends the message to an active object and limits nested calls. This
        // one does not check that go is active. It also runs the static handlers and records
        // hover, press and drag state itself, where NGUI does that in its input processing.
        if (go == null || ignoreAllEvents || !PassesFilter(go)) return;
        MouseOrTouch prevTouch = currentTouch;
        int prevTouchID = currentTouchID;
        UICamera prevCurrent = current;
        if (currentTouch == null) currentTouch = mMouse;
        if (currentTouchID == -100) currentTouchID = -1;
        if (current == null && list.size > 0) current = list[0];
        currentTouch.current = go;
        switch (funcName)
        {
            case "OnClick": onClick?.Invoke(go); break;
            case "OnHover":
                if ((bool)obj) hoveredObject = go;
                else if (hoveredObject == go) hoveredObject = null;
                onHover?.Invoke(go, (bool)obj);
                break;
            case "OnPress":
                currentTouch.pressed = (bool)obj ? go : null;
                if ((bool)obj && current != null) current.LastPressedFrameCount = Time.frameCount;
                onPress?.Invoke(go, (bool)obj);
                break;
            case "OnScroll": onScroll?.Invoke(go, (float)obj); break;
            case "OnKey": onKey?.Invoke(go, (KeyCode)obj); break;
            case "OnDragStart": isDragging = true; currentTouch.dragged = go; break;
            case "OnDragEnd": isDragging = false; currentTouch.dragged = null; break;
        }
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
        currentTouch = prevTouch;
        currentTouchID = prevTouchID;
        current = prevCurrent;
    }

    static bool PassesFilter(GameObject go)
    {
        if (filterEventNotifyByTag.Count == 0) return true;
        for (Transform t = go.transform; t != null; t = t.parent)
            if (filterEventNotifyByTag.Contains(t.gameObject.tag)) return true;
        return false;
    }

    void OnEnable()
    {
        list.Add(this);
    }

    void OnDisable()
    {
        list.Remove(this);
    }

    // The first camera runs the per-frame work: pre-update handlers, screen resizes and mouse moves.
    void Update()
    {
        if (list[0] != this) return;
        OnPreUpdate?.Invoke();
        Vector2 screen = new Vector2(Screen.width, Screen.height);
        if (screen != mLastScreen)
        {
            bool first = mLastScreen == Vector2.zero;
            mLastScreen = screen;
            if (!first) onScreenResize?.Invoke();
        }
        Vector2 mouse = Input.mousePosition;
        if (cachedCamera != null) lastWorldPosition = cachedCamera.ScreenToWorldPoint(Input.mousePosition);
        if (mouse == mLastMouse) return;
        Vector2 delta = mouse - mLastMouse;
        mLastMouse = mouse;
        if (ignoreAllEvents) return;
        // The move is the mouse's, seen by this camera, as NGUI's handlers read it.
        int prevTouchID = currentTouchID;
        MouseOrTouch prevTouch = currentTouch;
        UICamera prevCurrent = current;
        currentTouchID = -1;
        currentTouch = mMouse;
        current = this;
        onMouseMove?.Invoke(delta);
        currentTouchID = prevTouchID;
        currentTouch = prevTouch;
        current = prevCurrent;
    }
}

// Hands the events its object receives to the delegates set on it.
public class UIEventListener : MonoBehaviour
{
    public UICamera.VoidDelegate onClick;
    public UICamera.VoidDelegate onSubmit;
    public UICamera.VoidDelegate onDragStart;
    public UICamera.VoidDelegate onDragEnd;
    public UICamera.BoolDelegate onHover;
    public UICamera.BoolDelegate onPress;
    public UICamera.BoolDelegate onSelect;
    public UICamera.FloatDelegate onScroll;
    public UICamera.VectorDelegate onDrag;

    void OnClick() { onClick?.Invoke(gameObject); }
    void OnSubmit() { onSubmit?.Invoke(gameObject); }
    void OnDragStart() { onDragStart?.Invoke(gameObject); }
    void OnDragEnd() { onDragEnd?.Invoke(gameObject); }
    void OnHover(bool isOver) { onHover?.Invoke(gameObject, isOver); }
    void OnPress(bool isPressed) { onPress?.Invoke(gameObject, isPressed); }
    void OnSelect(bool selected) { onSelect?.Invoke(gameObject, selected); }
    void OnScroll(float delta) { onScroll?.Invoke(gameObject, delta); }
    void OnDrag(Vector2 delta) { onDrag?.Invoke(gameObject, delta); }
}

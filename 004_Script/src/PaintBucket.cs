/*
 * A toggle button for the paint bucket tool, built like EyeDropper, that keeps Preferences'
 * BelleMexConfig.ToolMode in step. Setting IsActive writes the tool mode, and a change to another
 * mode turns it off. Button and cursor updates wait for the next Update through mUpdateState. A
 * click turns the eyedropper off, and clears the selection when turning on.
 */
using UnityEngine;

public class PaintBucket : MonoBehaviour {
    public static PaintBucket current;

    private SBButtonColor buttonColor;
    
    private bool isActive = false;

    public Texture2D mouseCursorTexture;

    private bool mUpdateState;

    public bool IsActive {
        get => isActive;
        set {
            // The same value returns early, which also ends re-entry if the tool-mode handler sets
            // IsActive while ToolMode is being written.
            if (isActive == value) return;
            isActive = value;
            mUpdateState = true;

            if (isActive) {
                Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.PaintBucket;
            }
            else {
                // Resets to Select only if the mode is still PaintBucket, so a tool chosen
                // elsewhere is kept.
                if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.PaintBucket) {
                    Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Select;
                }
            }
        }
    }

    public void updateCursor() {
        mUpdateState = true;
    }

    private void getComponents() {
        buttonColor = GetComponent<SBButtonColor>();
    }

    private void Start() {
        getComponents();
        Preferences.Instance.BelleMexConfig.onChangedToolMode += HandleChangedToolMode;
        current = this;
    }

    private void OnDestroy() {
        Preferences.Instance.BelleMexConfig.onChangedToolMode -= this.HandleChangedToolMode;
        if (MouseCursorManager.Current != null) {
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        }
    }

    private void HandleChangedToolMode() {
        if (Preferences.Instance.BelleMexConfig.ToolMode != ToolModeT.PaintBucket) {
            IsActive = false;
        }
    }

    private void OnClick() {
        // The two tools exclude each other; EyeDropper.current must already exist.
        EyeDropper.current.IsActive = false;
        if (!isActive) {
            SelectionManager.Instance.clearSelection();
        }

        IsActive = !IsActive;
        mUpdateState = true;
    }

    private void updateState() {
        if (isActive) {
            // Both branches set the normal cursor; only the button's pressed state differs.
            if (MouseCursorManager.Current != null) {
                MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
            }

            buttonColor.SetState(SBButtonColor.State.Pressed);
        }
        else {
            buttonColor.SetState(SBButtonColor.State.Normal);
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
        }
    }

    private void Update() {
        if (mUpdateState) {
            updateState();
            mUpdateState = false;
        }
    }
}

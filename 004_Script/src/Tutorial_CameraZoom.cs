/*
 * Constructing the step hooks the zoom event of each viewport and installs an event guard. The
 * first zoom unhooks every viewport and sets the flag that CheckMissionIsCompleted returns.
 * RestoreConfig removes only the hooks, so the guard stays until Tutorial_EventGuard.DestroyAll.
 */
using Script.UI_Script.Viewport;
using UnityEngine;

/// <summary>
/// Zoom step: completes on the first zoom in any viewport.
/// </summary>
public class Tutorial_CameraZoom
{
    private bool isCompleted = false;

    public Tutorial_CameraZoom()
    {
        ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted()
    {
        return isCompleted;
    }

    public void OnHandleZoom()
    {
        // The hooks come off before the flag is set, so later zooms do nothing.
        RestoreConfig();
        isCompleted = true;
    }

    public void ConfigureInitialState()
    {
        foreach (Viewport item in ViewportsManager.Instance.ViewportList)
        {
            item.GetComponent<BoxCollider>().enabled = true;
            item.ViewportCameraRig.OrbitControl.onChangeZoom += OnHandleZoom;
        }
        Tutorial_EventGuard.BlockAllWOScene();
    }

    public void RestoreConfig()
    {
        foreach (Viewport item in ViewportsManager.Instance.ViewportList)
        {
            item.ViewportCameraRig.OrbitControl.onChangeZoom -= OnHandleZoom;
        }
    }
}

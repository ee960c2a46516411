/*
 * Checks the camera-rotation mission. Construction re-enables viewport colliders, blocks other
 * input and subscribes to each viewport's rotation event. The first rotation unsubscribes and sets
 * the flag that CheckMissionIsCompleted reports.
 */
using Script.Preference;
using Script.UI_Script.Viewport;
using UnityEngine;

public class Tutorial_CameraRotate
{
    public delegate bool BoolDelegate();

    private bool isCompleted = false;

    public BoolDelegate onComplete;

    public Tutorial_CameraRotate()
    {
        ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted()
    {
        return isCompleted;
    }

    public void OnHandleRotation()
    {
        // Unsubscribing first stops later rotations from running this again; RestoreConfig also
        // serves as the failure hook.
        RestoreConfig();
        isCompleted = true;
    }

    public void ConfigureInitialState()
    {
        foreach (Viewport item in ViewportsManager.Instance.ViewportList)
        {
            item.GetComponent<BoxCollider>().enabled = true;
            item.ViewportCameraRig.OrbitControl.onChangeRotation += OnHandleRotation;
        }
        Tutorial_EventGuard.BlockAllWOScene();
    }


    public void RestoreConfig()
    {
        foreach (Viewport item in ViewportsManager.Instance.ViewportList)
        {
            item.ViewportCameraRig.OrbitControl.onChangeRotation -= OnHandleRotation;
        }
    }
}

/*
 * Checks the camera-pan mission. Construction re-enables viewport colliders, blocks other input
 * and subscribes to each viewport's pan event. The first pan unsubscribes and sets the flag that
 * CheckMissionIsCompleted reports.
 */
using Script.Preference;
using Script.UI_Script.Viewport;
using UnityEngine;

public class Tutorial_CameraPan
{
    public delegate bool BoolDelegate();

    private bool isCompleted = false;

    public BoolDelegate onComplete;

    public Tutorial_CameraPan()
    {
        ConfigureInitialState();
    }

    public bool CheckMissionIsCompleted()
    {
        return isCompleted;
    }

    public void OnHandlePan()
    {
        // Unsubscribing first stops later pans from running this again; RestoreConfig is also the
        // mission's failure hook.
        RestoreConfig();
        isCompleted = true;
    }

    public void ConfigureInitialState()
    {
        foreach (Viewport item in ViewportsManager.Instance.ViewportList)
        {
            item.GetComponent<BoxCollider>().enabled = true;
            item.ViewportCameraRig.OrbitControl.onChangePan += OnHandlePan;
        }
        Tutorial_EventGuard.BlockAllWOScene();
    }


    public void RestoreConfig()
    {
        foreach (Viewport item in ViewportsManager.Instance.ViewportList)
        {
            item.ViewportCameraRig.OrbitControl.onChangePan -= OnHandlePan;
        }
    }
}

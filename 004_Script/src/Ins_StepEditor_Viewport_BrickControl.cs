using UnityEngine;

/// <summary>
/// Pointer handling of the step editor's viewport: where the pointer hits the model, or the ground
/// under it, and where the context menu was opened.
/// </summary>
public class Ins_StepEditor_Viewport_BrickControl : MonoBehaviour
{
    [SerializeField] private Camera raycastCamera;

    public Vector3 HittedPosForPopUpMenu { get; private set; }

    public Vector3 LastHittedPos
    {
        get
        {
            var ray = raycastCamera.ScreenPointToRay(Input.mousePosition);
            if (UnityEngine.Physics.Raycast(ray, out var hit))
                return hit.point;
            return new Plane(Vector3.up, Vector3.zero).Raycast(ray, out float enter) ? ray.GetPoint(enter) : Vector3.zero;
        }
    }

    /// <summary>
    /// A right press (NGUI touch -2) opens the context menu.
    /// </summary>
    private void OnPress(bool isDown)
    {
        if (isDown && UICamera.currentTouchID == -2)
            HittedPosForPopUpMenu = LastHittedPos;
    }
}

using System;
using UnityEngine;

/// <summary>
/// Orbits the viewport camera around a target: dragging with the right button turns it, with the
/// middle button (or the left one with Space held) pans it. The view itself is a CameraControlInfo, placed on this transform.
/// </summary>
public class OrbitControl : MonoBehaviour
{
    private const float DefaultZoomDistance = 800f;

    private readonly CameraControlInfo info = new CameraControlInfo { zoomDistance = DefaultZoomDistance };
    private Vector3 lastMousePosition;

    public event Action onChangeRotation;
    public event Action onChangeZoom;
    public event Action onChangePan;
    public event Action onChangePosition;
    public event Action onSetTransform;

    public bool IsNeedToSetTransform { get; set; } = true;
    public bool IsOnControlOrbitControl { get; private set; }
    public CameraOrientationT ViewportCameraOrientation { get; private set; } = CameraOrientationT.Free;

    public bool isAllowRotation { get => info.IsAllowRotation; set => info.IsAllowRotation = value; }
    public float fai { get => info.fai; set => info.fai = value; }
    public float theta { get => info.theta; set => info.theta = value; }
    public Vector3 targetPos => info.targetPos;

    /// <summary>
    /// True while the camera is past a pole and sees the model upside down.
    /// </summary>
    public bool m_isInverted => Mathf.Abs(info.fai) >= Mathf.PI / 2;

    public Vector3 TargetPos
    {
        get => info.targetPos;
        set
        {
            info.targetPos = value;
            IsNeedToSetTransform = true;
            onChangePosition?.Invoke();
        }
    }

    public float ZoomDistance
    {
        get => info.zoomDistance;
        set
        {
            info.zoomDistance = Mathf.Clamp(value, 10f, 50000f);
            IsNeedToSetTransform = true;
            onChangeZoom?.Invoke();
        }
    }

    public void exportTo(CameraControlInfo target) => target.Copy(info);

    public void apply(OrbitControl other) => apply(other.info, false, false);

    /// <summary>
    /// Takes over a saved view; the flags say whether rotation and zoom listeners hear of it.
    /// </summary>
    public void apply(CameraControlInfo source, bool notifyRotation, bool notifyZoom)
    {
        info.Copy(source);
        IsNeedToSetTransform = true;
        if (notifyRotation) onChangeRotation?.Invoke();
        if (notifyZoom) onChangeZoom?.Invoke();
    }

    /// <summary>
    /// Back to the default angles; unless only the angles are asked for, also to the origin and the
    /// default distance.
    /// </summary>
    public void reset(bool anglesOnly)
    {
        var defaults = new CameraControlInfo();
        info.fai = defaults.fai;
        info.theta = defaults.theta;
        if (!anglesOnly)
        {
            info.targetPos = Vector3.zero;
            info.zoomDistance = DefaultZoomDistance;
        }
        IsNeedToSetTransform = true;
    }

    /// <summary>
    /// Moves the target across the screen by a distance in pixels.
    /// </summary>
    public void pan(Vector2 delta)
    {
        var scale = info.zoomDistance / 500f;
        info.targetPos += (transform.right * delta.x + transform.up * delta.y) * scale;
        IsNeedToSetTransform = true;
        onChangePan?.Invoke();
    }

    /// <summary>
    /// Turns the camera to a fixed side view; Free and Orthogonal keep the current angles.
    /// </summary>
    public void setFromPosByCameraOrientation(CameraOrientationT orientation)
    {
        ViewportCameraOrientation = orientation;
        const float pole = Mathf.PI / 2 - 0.0001f;
        switch (orientation)
        {
            case CameraOrientationT.Front: SetAngles(0f, 0f); break;
            case CameraOrientationT.Back: SetAngles(0f, Mathf.PI); break;
            case CameraOrientationT.Left: SetAngles(0f, -Mathf.PI / 2); break;
            case CameraOrientationT.Right: SetAngles(0f, Mathf.PI / 2); break;
            case CameraOrientationT.Top: SetAngles(-pole, 0f); break;
            case CameraOrientationT.Bottom: SetAngles(pole, 0f); break;
        }
    }

    private void SetAngles(float newFai, float newTheta)
    {
        info.fai = newFai;
        info.theta = newTheta;
        IsNeedToSetTransform = true;
    }

    private void Update()
    {
        var mousePosition = Input.mousePosition;
        var delta = (Vector2)(mousePosition - lastMousePosition);
        lastMousePosition = mousePosition;

        var rotating = isAllowRotation && Input.GetMouseButton(1);
        // Space is the pan shortcut: a left drag with it held pans as the middle button does.
        var panning = Input.GetMouseButton(2) || Input.GetKey(KeyCode.Space) && Input.GetMouseButton(0);
        IsOnControlOrbitControl = (rotating || panning) && delta != Vector2.zero;
        if (IsOnControlOrbitControl)
        {
            if (rotating)
            {
                info.OnMouseMove(delta);
                info.f0Dir = Vector3.zero;
                IsNeedToSetTransform = true;
                onChangeRotation?.Invoke();
            }
            else
            {
                pan(-delta);
            }
        }

        if (!IsNeedToSetTransform)
            return;
        IsNeedToSetTransform = false;
        info.updateCameraTransform(transform);
        onSetTransform?.Invoke();
    }
}

using UnityEngine;

/// <summary>
/// The pose and projection of a camera, taken when an export starts so later camera moves do not
/// change it.
/// </summary>
public class CameraInformation
{
    public Vector3 Position { get; }
    public Quaternion Rotation { get; }
    public bool IsOrthographic { get; }
    public float FieldOfView { get; }
    public float OrthographicSize { get; }
    public float Aspect { get; }

    public CameraInformation(Camera camera)
    {
        Position = camera.transform.position;
        Rotation = camera.transform.rotation;
        IsOrthographic = camera.orthographic;
        FieldOfView = camera.fieldOfView;
        OrthographicSize = camera.orthographicSize;
        Aspect = camera.aspect;
    }
}

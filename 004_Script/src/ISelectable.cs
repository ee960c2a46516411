using UnityEngine;

/// <summary>
/// Something other than a part that can be selected and moved in the viewport, such as a reference
/// image.
/// </summary>
public interface ISelectable
{
    bool IsSelected { get; set; }
    bool IsLocked { get; set; }
    bool IsHidden { get; set; }
    Vector3 Position { get; set; }
    Quaternion Rotation { get; set; }
    Vector3 Scale { get; set; }
    Vector3 LocalSize { get; }
}

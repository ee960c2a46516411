using UnityEngine;

/// <summary>
/// Something placed by a transform matrix, such as a part that connectivities belong to.
/// </summary>
public interface ITransformable
{
    Matrix4x4 TransformMatrix { get; set; }
}

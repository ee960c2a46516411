/// <summary>
/// The view a viewport camera shows: free (perspective) or orthogonal rotation, or one of the six
/// fixed side views.
/// </summary>
public enum CameraOrientationT
{
    Free,
    Orthogonal,
    Front,
    Back,
    Left,
    Right,
    Top,
    Bottom
}

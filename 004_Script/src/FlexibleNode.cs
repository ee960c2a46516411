/// <summary>
/// Looks up the DrawableElement on this same GameObject once, when Unity calls Start, and keeps it.
/// </summary>
public class FlexibleNode : UnityEngine.MonoBehaviour
{
    private DrawableElement de;

    void Start()
    {
        de = GetComponent<DrawableElement>();
    }

}

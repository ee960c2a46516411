using UnityEngine;

/// <summary>
/// The scaling gizmo. Giving it a target shows it on that selectable; null hides it.
/// </summary>
public class ScaleTool : MonoBehaviour
{
    private static ScaleTool s_instance;
    private ISelectable _targetObject;

    public static ScaleTool Instance => s_instance != null ? s_instance : new GameObject("ScaleTool").AddComponent<ScaleTool>();

    public ISelectable TargetObject
    {
        get => _targetObject;
        set
        {
            _targetObject = value;
            gameObject.SetActive(value != null);
        }
    }

    private void Awake()
    {
        s_instance = this;
    }
}

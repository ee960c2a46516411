using UnityEngine;

/// <summary>
/// Carries no data. It only marks a serialized field, so a PropertyDrawer registered for this type
/// can draw that field.
/// </summary>
public class LayerAttribute : PropertyAttribute
{
    // must have default constructor (or internal constructor)
    public LayerAttribute() {}
}

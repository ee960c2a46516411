using UnityEngine;

/// <summary>
/// The dialog for importing a 3D model as a brick sculpture; it is created through
/// Import3DModelDialog_Factory.
/// </summary>
public class Import3DModelDialog : MonoBehaviour
{
}

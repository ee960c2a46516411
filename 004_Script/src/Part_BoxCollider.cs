using UnityEngine;

/// <summary>
/// Gets called a Part_BoxCollider collides with another collider.
/// 
/// Example code:
/// 
/// Part_BoxCollider partBoxCollider = Part_BoxCollider.Instantiate (part.transform);partBoxCollider.onTriggerEnterAction = (Collider other) => {
///            print(part.name + " has entered " + other.name);
/// };
/// </summary>
public class Part_BoxCollider : MonoBehaviour {
  public delegate void ColliderDelegate(Collider other);

  public static GameObject prefab;
  public ColliderDelegate onTriggerEnter;
  public ColliderDelegate onTriggerExit;
  /// <summary>
  /// Loads the prefab once and places a copy under the given parent.
  /// </summary>
  public static Part_BoxCollider Instantiate (Transform parent) {

    if (prefab == null) {
      prefab = Resources.Load ("Part_BoxColliders") as GameObject;

    }

    return Instantiate (prefab, parent).GetComponent<Part_BoxCollider> ();
  }

  void OnTriggerEnter (Collider other) {
    // Contacts with other box colliders are ignored, so collider boxes touching each other never
    // fire the callbacks.
    if(other is BoxCollider)
    {
      return;
    }
    if (this.onTriggerEnter != null) {
      this.onTriggerEnter (other);
    }
  }

  void OnTriggerExit(Collider other)
  {
    if (other is BoxCollider) {
      return;
    }
    this.onTriggerExit?.Invoke(other);
  }
}

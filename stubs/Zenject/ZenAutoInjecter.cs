// Stand-in for Zenject: ZenAutoInjecter, on a prefab that is instantiated without the container, injects its object and children when it wakes.
using UnityEngine;

namespace Zenject
{
    public class ZenAutoInjecter : MonoBehaviour
    {
        // From the scene's context, or the project's where the scene has none.
        public void Awake()
        {
            SceneContext scene = Object.FindObjectOfType<SceneContext>();
            (scene != null ? scene.Container : ProjectContext.Instance.Container).InjectGameObject(gameObject, null, null);
        }
    }
}

// Stand-in for Unity's Standard Assets image effects: the antialiasing camera effect, a plain component; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Antialiasing : MonoBehaviour
    {
    }
}

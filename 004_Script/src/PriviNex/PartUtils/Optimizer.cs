/*
 * ScriptableObject asset created from the PriviNex/PartUtils/Optimizer menu entry; it holds no
 * data and its Reset is empty.
 */
using UnityEngine;

namespace PriviNex.PartUtils {
[CreateAssetMenu(menuName = "PriviNex/PartUtils/Optimizer", fileName = "optimizer")]
public class Optimizer : ScriptableObject {

    public void Reset() {
    }
}
}

using System.Collections.Generic;

namespace Studio.Connectivity
{
    /// <summary>
    /// The physics of one part file: its connectivities (".conn") or its colliders (".col").
    /// </summary>
    public abstract class PhysicsFile
    {
    }

    public class ConnectivityFile : PhysicsFile
    {
        public List<IConnectivity> ConnectivityList { get; set; }
    }

    public class ColliderFile : PhysicsFile
    {
        public List<ICollider> ColliderList { get; set; }
    }
}

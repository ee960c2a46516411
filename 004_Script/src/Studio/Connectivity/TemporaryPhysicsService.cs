using System.Collections.Generic;

namespace Studio.Connectivity
{
    /// <summary>
    /// Hands out copies of physics lists, so a part can place and change its own connectivities
    /// without touching the shared ones.
    /// </summary>
    public class TemporaryPhysicsService
    {
        private static TemporaryPhysicsService s_instance;

        public static TemporaryPhysicsService Instance => s_instance ?? new TemporaryPhysicsService();

        public TemporaryPhysicsService()
        {
            s_instance = this;
        }

        public ConnectivityFile GetACopyOfConnectivityFile(ConnectivityFile file)
        {
            if (file?.ConnectivityList == null)
                return null;
            var copies = new List<IConnectivity>(file.ConnectivityList.Count);
            foreach (var conn in file.ConnectivityList)
            {
                var copy = global::Connectivity.copy(conn);
                if (copy != null)
                    copies.Add(copy);
            }
            return new ConnectivityFile { ConnectivityList = copies };
        }
    }
}

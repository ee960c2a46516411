/*
 * Connectivity-specific physics database contract, whose static Instance hides the base
 * interface's member of that name.
 */
using Cysharp.Threading.Tasks;
using Studio.Connectivity;
using UnityEngine;

namespace Script.Physics
{
    public interface IConnectivityDatabaseService : IPhysicsDatabaseService<IConnectivity, ConnectivityFile>
    {
        public static new IConnectivityDatabaseService Instance { get; set; }
    }
}

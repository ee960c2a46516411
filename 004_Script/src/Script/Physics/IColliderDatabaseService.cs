/*
 * Collider-specific physics database contract; its static Instance hides the base interface's
 * member.
 */
using Cysharp.Threading.Tasks;
using Studio.Connectivity;
using UnityEngine;

namespace Script.Physics
{
    public interface IColliderDatabaseService : IPhysicsDatabaseService<ICollider, ColliderFile>
    {
        static new IColliderDatabaseService Instance { get; set; }
    }
}

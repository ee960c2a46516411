/*
 * Plain-field counterparts of the engine's Vector3 and Quaternion. Implicit conversions in both
 * directions copy the components, so either form can be assigned where the other is expected.
 */
using System;
using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// A Vector3 as plain fields, for serializers that do not know the engine types.
    /// </summary>
    [Serializable]
    public struct SerializableVector3
    {
        /// <summary>
        /// Public fields rather than properties, since [Serializable] serialization works on
        /// fields.
        /// </summary>
        public float x, y, z;

        public SerializableVector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator Vector3(SerializableVector3 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator SerializableVector3(Vector3 v) => new SerializableVector3(v.x, v.y, v.z);
    }

    /// <summary>
    /// The Quaternion counterpart, whose components are copied as they are, with no normalization
    /// in either direction.
    /// </summary>
    [Serializable]
    public struct SerializableQuaternion
    {
        public float x, y, z, w;

        public SerializableQuaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static implicit operator Quaternion(SerializableQuaternion q) => new Quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator SerializableQuaternion(Quaternion q) => new SerializableQuaternion(q.x, q.y, q.z, q.w);
    }
}

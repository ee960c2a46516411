/*
 * Pairs two connectivity samples, from and to, with a screen distance value.
 */
using UnityEngine;

namespace Script.Supports.Utils
{
    public struct NativeConnectivityTestCase
    {
        public NativeConnectivitySampleInfo ConnectionInfoFrom;
        public NativeConnectivitySampleInfo ConnectionInfoTo;
        public float ScreenDistance;
    }
}

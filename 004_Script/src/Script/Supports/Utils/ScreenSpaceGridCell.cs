/*
 * Represents a screen-space grid cell with two unsafe lists of connectivity samples, read as one
 * sequence. Dispose frees both lists, while Clear empties them so the cell can be reused.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Script.Supports.Utils
{
    public struct ScreenSpaceGridCell
    {
        public UnsafeList<NativeConnectivitySampleInfo> ConnectivityList;
        public UnsafeList<NativeConnectivitySampleInfo> MatrixItemList;

        public int Count => ConnectivityList.Length + MatrixItemList.Length;

        public NativeConnectivitySampleInfo this[int index]
        {
            // Indices below the connectivity count read ConnectivityList, and the rest read
            // MatrixItemList at an offset. For example, 3 connectivity entries and 2 matrix items
            // give Count 5, and index 4 reads MatrixItemList[1].
            get =>
                index < ConnectivityList.Length ? ConnectivityList[index] : MatrixItemList[index - ConnectivityList.Length];
        }

        public void Clear()
        {
            ConnectivityList.Clear();
            MatrixItemList.Clear();
        }

        public void Dispose()
        {
            ConnectivityList.Dispose();
            MatrixItemList.Dispose();
        }
    }
}

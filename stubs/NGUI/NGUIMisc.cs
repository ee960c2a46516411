// Stand-in for NGUI: small helpers (the obfuscation marker, real time, the list UICamera keeps, NGUITools).
using System;
using UnityEngine;

public class DoNotObfuscateNGUI : Attribute { }

public static class RealTime
{
    public static float time => Time.realtimeSinceStartup;
}

public class BetterList<T>
{
    public T[] buffer = new T[8];
    public int size;

    public T this[int i]
    {
        get => buffer[i];
        set => buffer[i] = value;
    }

    public void Add(T item)
    {
        if (size == buffer.Length) Array.Resize(ref buffer, size * 2);
        buffer[size++] = item;
    }

    public bool Remove(T item)
    {
        int i = Array.IndexOf(buffer, item, 0, size);
        if (i < 0) return false;
        Array.Copy(buffer, i + 1, buffer, i, --size - i);
        buffer[size] = default;
        return true;
    }
}

public static class NGUITools
{
    // Children are detached at once, so the caller can rebuild the list in the same frame.
    public static void DestroyChildren(Transform t)
    {
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            Transform child = t.GetChild(i);
            child.SetParent(null);
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }
}

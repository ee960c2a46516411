/*
 * Caps the number of tracked BoxColliders by grouping them by truncated volume and destroying the
 * smallest ones when the count grows too large. The lazily created singleton hooks Reset to two
 * BelleMex events. AddCollider goes through CanAddCollider; once the total reaches 220000,
 * DismissColliders destroys whole smallest-volume groups until at most 200000 remain and raises
 * m_minVolume to the smallest remaining volume, so smaller colliders are then refused.
 * DestroyCollider removes one collider and returns the floor to 0 once the total drops below
 * 100000.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ColliderCountManager
{
    const long MAX_COLLIDER_COUNT = 220000;

    /// <summary>
    /// 부피가 작은 순서로 나열됨
    /// </summary>
    SortedDictionary<long, Dictionary<BoxCollider, bool>> m_volumeToCollidersMap;
    /// <summary>
    /// Volumes below this floor are refused; 0 accepts everything.
    /// </summary>
    long m_minVolume;
    long m_total;

    const long COLLIDER_COUNT_FOR_DISMISSAL = 200000; //제거 시작
    const long COLLIDER_COUNT_FOR_RESET_MIN_VOLUME = 100000; //제거 끝


    #region Instance
    static ColliderCountManager s_instance = null;
    static object s_syncRoot = new object();
    public static ColliderCountManager Instance
    {
        get
        {
            lock (s_syncRoot)
            {
                if (s_instance == null)
                {
                    s_instance = new ColliderCountManager();
                }
            }
            
            return s_instance;
        }
    }
    #endregion

    #region Constructors
    private ColliderCountManager()
    {
        m_volumeToCollidersMap = new System.Collections.Generic.SortedDictionary<long, Dictionary<BoxCollider, bool>>();
        Reset();
        BelleMex.Instance.onPrepareOpenLDrawFile += Reset;
        BelleMex.Instance.onCloseAll += Reset;
    }
    #endregion

    public bool CanAddCollider(long volume)
    {
        if (volume < m_minVolume)
            return false;

        if (m_total >= MAX_COLLIDER_COUNT)
        {
            DismissColliders();
            // Checked again because dismissal may have just raised the floor above this volume.
            if (volume < m_minVolume)
                return false;
        }

        return true;
    }

    /// <returns>부피가 충분할 경우(collider 생성 가능)에만 true</returns>
    public bool AddCollider(long volume, BoxCollider collider)
    {
        if (CanAddCollider(volume) == false)
            return false;

        Dictionary<BoxCollider, bool> map = null;
        if (m_volumeToCollidersMap.TryGetValue(volume, out map) == false)
        {
            map = new Dictionary<BoxCollider, bool>();
            m_volumeToCollidersMap.Add(volume, map);
        }

        // Adding the same collider twice at one volume throws, as Dictionary.Add does for a
        // duplicate key.
        map.Add(collider, true);
        m_total++;

        return true;
    }

    public bool AddCollider(BoxCollider collider)
    {
        long volume = GetVolume(collider);
        return AddCollider(volume, collider);
    }

    public void DestroyCollidersInGameObject(GameObject go)
    {
        var colliders = go.GetComponents<BoxCollider>();
        for (int i = 0, count = colliders.Length; i < count; i++)
        {
            DestroyCollider(colliders[i]);
        }
    }

    public void DestroyCollider(BoxCollider collider)
    {
        // The volume is recomputed from the current size, so a collider resized since it was added
        // is not found, and is neither destroyed nor uncounted.
        long volume = GetVolume(collider);
        Dictionary<BoxCollider, bool> map = null;
        if (m_volumeToCollidersMap.TryGetValue(volume, out map) == true)
        {
            if (map.ContainsKey(collider) == true)
            {
                UnityEngine.Object.Destroy(collider);
                map.Remove(collider);
                m_total--;
            }
        }

        if (m_minVolume > 0 && m_total < COLLIDER_COUNT_FOR_RESET_MIN_VOLUME)
        {
            m_minVolume = 0;
        }
    }

    void DismissColliders()
    {
        // Whole groups go at once, so the total can end well under the limit: 220000 minus a group
        // of 30000 leaves 190000.
        while (m_total > COLLIDER_COUNT_FOR_DISMISSAL)
        {
            var enumerator = m_volumeToCollidersMap.GetEnumerator();
            enumerator.MoveNext();
            var pair = enumerator.Current;

            m_total -= pair.Value.Count;
            foreach (var kvp in pair.Value)
            {
                UnityEngine.Object.DestroyImmediate(kvp.Key);
            }

            m_volumeToCollidersMap.Remove(pair.Key);
        }

        var enumerator2 = m_volumeToCollidersMap.GetEnumerator();
        enumerator2.MoveNext();
        m_minVolume = enumerator2.Current.Key;
    }

    long GetVolume(BoxCollider collider)
    {
        // Truncates toward zero, so a 0.5 x 0.5 x 0.5 box gets volume 0 and falls in the first
        // group to be dismissed.
        return (long)((collider.size.x) * (collider.size.y) * (collider.size.z));   //작은 수는 0을 고려
    }

    public void Reset()
    {
        // Only forgets the colliders; none are destroyed here.
        m_volumeToCollidersMap.Clear();
        m_minVolume = 0;
        m_total = 0;
    }
}

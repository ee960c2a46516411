using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets a category row be dropped onto another to move it there. The rows' new order is saved as
/// the user's category order of the current palette mode, by (Index, SubIndex).
/// </summary>
public class UIDragDropItem_BuildingPalette_Category_Item : MonoBehaviour
{
    void OnDrop(GameObject dropped)
    {
        UIDragDropItem_BuildingPalette_Category_Item other = dropped != null ? dropped.GetComponent<UIDragDropItem_BuildingPalette_Category_Item>() : null;
        if (other == null || other == this || other.transform.parent != transform.parent) return;
        int index = 0;
        foreach (Transform row in transform.parent)
        {
            if (row == transform) break;
            index++;
        }
        other.transform.SetSiblingIndex(index);
        transform.parent.GetComponent<UIFlow>()?.Reposition();

        var config = Preferences.Instance.BucketLibrary_CustomOrderConfig;
        var order = Preferences.Instance.BelleMexConfig.BuildingPaletteMode == BuildingPaletteMode.Shape ? config.CustomOrderBuckets_XP : config.CustomOrderBuckets_BL;
        order.Clear();
        foreach (Transform row in transform.parent)
        {
            Bucket bucket = row.GetComponent<BuildingPalette_CategoryItem>()?.Bucket;
            if (bucket != null) order.Add(new KeyValuePair<int, int>(bucket.Index, bucket.SubIndex));
        }
        Preferences.Instance.BucketLibrary_CustomOrderConfig = config;
    }
}

/*
 * On start, turns off sprite updates on the Category drop-down list and refreshes this widget's
 * anchors.
 */
using UnityEngine;

public class BuildingPalette_BrickPalette : MonoBehaviour
{
    void init()
    {
        transform.Find("Category").GetComponent<DropDownList>().updateSprite = false;

        GetComponent<UIWidget>().UpdateAnchors();
    }

    void Start()
    {
        init();
    }
}

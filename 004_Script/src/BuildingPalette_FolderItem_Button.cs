using UnityEngine;

/// <summary>
/// Only records the hover state; ParentItem can be set but is never read.
/// </summary>
public class BuildingPalette_FolderItem_Button : MonoBehaviour
{
    private bool isHover = false;
    public bool IsHover {
        get {
            return isHover;
        }
    }

    private BuildingPalette_FolderItem parentItem;
    public BuildingPalette_FolderItem ParentItem
    {
        set { this.parentItem = value; }
    }

	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update () 
    {	
	}


    void OnHover(bool isOver)
    {
        isHover = isOver;
    }
}

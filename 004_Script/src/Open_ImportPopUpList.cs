/*
 * Holds inspector references to the four import menu items and has no behavior of its own.
 */
using UnityEngine;

public class Open_ImportPopUpList : MonoBehaviour {
    public SBMenuItem ImportModel;
    public SBMenuItem ImportLegoSet;
    public SBMenuItem Import3DModel;
    public SBMenuItem ImportMosaic;
}

/*
 * Each frame relabels the navigator and inspector menu items to read Show when that panel is
 * hidden and Hide when it is shown. Nothing changes until both panels exist.
 */
using UnityEngine;

public class Ins_Menubar_View : MonoBehaviour
{
    SBMenuItem_Style6   navigator;      //Hide Navigator, Show Navigator
    SBMenuItem_Style6   inspector;      //Hide Inspector, Show Inspector

    SBMenuItem_Style6   preview;         //Hide Builing Preview, Show Building Preview


    void Start()
    {
        Transform templete = transform.Find("FlowLayout");

        navigator   = templete.Find("Navigator").GetComponent<SBMenuItem_Style6>();
        inspector   = templete.Find("Inspector").GetComponent<SBMenuItem_Style6>();
        preview     = templete.Find("Preview").GetComponent<SBMenuItem_Style6>();

        // Running Update once here sets the labels as soon as the items are found, provided both
        // panels already exist.
        Update();
    }

    void Update()
    {
        if (Ins_PageDesign_Navigator.Current == null || Ins_PageDesign_Properties.current == null)
        {
            return;
        }

        if (Ins_PageDesign_Navigator.Current.IsHide)
        {
            navigator.OriginalText = "Show Navigator";
        }
        else
        {
            navigator.OriginalText = "Hide Navigator";
        }

        if (Ins_PageDesign_Properties.current.IsHide)
        {
            inspector.OriginalText = "Show Inspector";
        }
        else
        {
            inspector.OriginalText = "Hide Inspector";
        }
    }
}

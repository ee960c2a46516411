/*
 * Keeps the four depth-ordering menu items in step with the page view. They are disabled in Start.
 * Each frame they are enabled when the current page view has a depth controller for its selection
 * and disabled when it has none. When no page view exists, the items keep whatever state they last
 * had.
 */
using UnityEngine;

public class Ins_Menubar_Arrange : MonoBehaviour
{
    SBMenuItem_Style6 bringForward;
    SBMenuItem_Style6 bringToFront;
    SBMenuItem_Style6 sendBackward;
    SBMenuItem_Style6 sendToBack;

    void Start()
    {
        Transform   templete = transform.Find("FlowLayout");

        bringForward        = templete.Find("Bring Forward").GetComponent<SBMenuItem_Style6>();
        bringToFront        = templete.Find("Bring to Front").GetComponent<SBMenuItem_Style6>();
        sendBackward        = templete.Find("Send Backward").GetComponent<SBMenuItem_Style6>();
        sendToBack          = templete.Find("Send to Back").GetComponent<SBMenuItem_Style6>();

        //최초에는 enable이 되어 있어서 disable
        bringForward.IsDisable  = true;
        bringToFront.IsDisable  = true;
        sendBackward.IsDisable  = true;
        sendToBack.IsDisable    = true;
    }
    
    void Update()
    {
        if (Ins_PageDesign_PageView.Current == null)
        {
            return;
        }

        if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController == null)
        {   //선택된 컴포넌트가 없다
            // These calls run every frame without checking the current state, unlike the edit
            // menu, which toggles only on change.
            bringForward.disable();
            bringToFront.disable();
            sendBackward.disable();
            sendToBack.disable();
        }
        else
        {   //선택된 컴포넌트가 있다
            bringForward.enable();
            bringToFront.enable();
            sendBackward.enable();
            sendToBack.enable();
        }
    }
}

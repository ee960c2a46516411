/*
 * Opens a single about dialog from a resource prefab and places it under the overlay panel when
 * one exists. Dragging is kept within the first UI root's panel. Start fills the version label and
 * wires several links that open pages in the browser, plus a close button that destroys the
 * dialog. While the dialog is alive it adds a popup tag to the camera's event filter and shows the
 * overlay shadow. OnDestroy removes both, so the two steps must stay paired.
 */
using UnityEngine;

public class AboutDialog : MonoBehaviour
{
    /// <summary>
    /// Holds the open dialog so that Instantiate returns it instead of creating a second one.
    /// </summary>
    public static AboutDialog current;

    [SerializeField]
    UIEventListener _linkEyesight;

    UIEventListener linkLdraw;
    UIEventListener linkPovray;
    UIEventListener linkTerms;

    UILabel version;

    /// <summary>
    /// If a dialog is already held, returns it unchanged. Otherwise loads the prefab and parents
    /// it, then resets scale and local position so it sits at the parent's origin at unit scale.
    /// </summary>
    public static AboutDialog Instantiate()
    {
        if (current != null)
        {
            return current;
        }

        GameObject      ins                     = Instantiate(Resources.Load("UI Elements/AboutDialog")) as GameObject;
        AboutDialog     ad                      = ins.GetComponent<AboutDialog>();
        GameObject      instantiantionParent    = GameObject.Find("PanelForOverlay");

        if (instantiantionParent != null)
        {
            ins.transform.SetParent(instantiantionParent.transform);
        }

        ins.transform.localScale    = Vector3.one;
        ins.transform.localPosition = Vector3.zero;

        //Window.KeepInCamera를 하지 않아 카메라 밖을 벗어나기도 해서 대신해준다.
        UIDragObject uidrag         = ins.GetComponent<UIDragObject>();
        // The dialog's own widget is the rect kept inside the region, and UIRoot.list needs at
        // least one entry for the region lookup.
        uidrag.restrictWithinPanel  = true;
        uidrag.contentRect          = ins.GetComponent<UIWidget>();
        uidrag.panelRegion          = UIRoot.list[0].GetComponent<UIPanel>();

        current                     = ad;

        return ad;
    }

    /// <summary>
    /// Every child is found by a fixed path under Panel, so renaming one in the prefab makes Find
    /// return null and this method throws.
    /// </summary>
    private void getComponents()
    {
        version = transform.Find("Panel").Find("Version").GetComponent<UILabel>();

        VersionInfoForClient        versionInfo = LocalRepository.Instance.getVersionInfo();
        // With no version info in the local repository the label reads "Version null" instead of
        // failing.
        version.text = "Version " + (versionInfo != null ? versionInfo.version.ToStringForDisplay() : "null");

        //----------------------------------
        //---Recognition----
        Transform   recog   = transform.Find("Panel").Find("Recognition");

        //ldraw link
        linkLdraw = recog.Find("Link_ldraw").GetComponent<UIEventListener>();
        linkLdraw.onClick += delegate (GameObject obj)
        {
            Application.OpenURL("https://ldraw.org");
        };

        //povray link
        linkPovray = recog.Find("Link_povray").GetComponent<UIEventListener>();
        linkPovray.onClick += delegate (GameObject obj)
        {
            Application.OpenURL("http://povray.org");
        };

        // _linkEyesight comes from the inspector, while the other links are found by path.
        _linkEyesight.onClick += delegate (GameObject obj)
        {
            Application.OpenURL("https://www.privinex.com/help.asp?helpID=2079");
        };

        //----Terms----
        //PRIVACY POLICY link
        linkTerms = transform.Find("Panel").Find("Terms").Find("Link_terms").GetComponent<UIEventListener>();
        linkTerms.onClick += delegate (GameObject obj)
        {
            Application.OpenURL("https://www.privinex.com/help.asp?helpID=1919");
        };


        // Destroying the whole object triggers OnDestroy, which undoes the filter tag and shadow
        // set in Start.
        transform.Find("Panel").Find("Title").Find("Close").GetComponent<UIEventListener>().onClick += delegate (GameObject obj)
        {
            Destroy(this.gameObject);
        };

        transform.Find("Panel").Find("LDrawCA").GetComponent<UIEventListener>().onClick += delegate (GameObject obj)
        {
            Application.OpenURL("https://ldraw.org");
        };

    }

    // Use this for initialization
    void Start()
    {
        //---Set componets----
        getComponents();


        //----------------------------------
        //---Init UI Event----
        UICamera.filterEventNotifyByTag.Add("PopUpDialog");
        PanelForOverlay.ShowShadow();
    }

    private void OnDestroy()
    {
        // Removes the tag added in Start; the shadow is hidden in the same step so both return to
        // their state before the dialog opened.
        UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
        PanelForOverlay.HideShadow();
    }
}

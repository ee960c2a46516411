/*
 * Shows a spinning busy indicator over the overlay panel, created once and then reused by hiding
 * and reactivating it. Show and Hide are paired with the "ProgressBox" event filter: Show adds it
 * only when the indicator is missing or inactive, and Hide removes it. Each Show recentres the
 * indicator on the "Viewports" widget and can replace its text.
 */
using UnityEngine;

public class ProgressCircular : MonoBehaviour
{
    public static ProgressCircular current;

    private UISprite m_circular;
    private UILabel m_text;

    static public ProgressCircular Instance()
    {
        GameObject go = Instantiate(Resources.Load("ProgressCircular")) as GameObject;
        go.transform.SetParent(GameObject.Find("PanelForOverlayDepth1").transform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        ProgressCircular ret = go.GetComponent<ProgressCircular>();
        ret.Init();
        return ret;
    }

    static public void Show( string str = null)
    {
        // Checked before creation and activation, so repeated Show calls add the filter only once
        // per visible period.
        if (current == null || !current.gameObject.activeSelf)
        {
            UICamera.filterEventNotifyByTag.Add("ProgressBox");
        }

        if(current == null)
        {
            current = Instance();
        }
        current.gameObject.SetActive(true);

        current.Reset();
        // A null string keeps the text from the previous Show.
        if (str != null)
        {
            current.m_text.text = str;
        }
    }

    static public void Hide()
    {
        if(current == null)
        {
            return;
        }
        current.gameObject.SetActive(false);
        UICamera.filterEventNotifyByTag.Remove("ProgressBox");
    }

    public void Init()
    {
        m_circular = transform.Find("circular").GetComponent<UISprite>();
        m_text = transform.Find("text").GetComponent<UILabel>();
    }

    public void Reset()
    {
        m_circular.transform.Rotate(0, 0, 0);
        if (GameObject.Find("UI Root").transform.Find("Viewports") != null)
        {
            UIWidget sb1 = GameObject.Find("UI Root").transform.Find("Viewports").GetComponent<UIWidget>();
            // Converts the Viewports widget's centre to world space and then into this object's
            // parent space, so the indicator sits over that widget.
            transform.localPosition = transform.parent.InverseTransformPoint(sb1.transform.TransformPoint(sb1.localCenter));
        }
    }

    void Update()
    {
        int speed = 40;
        // 360 * 40 / 60 is 240, so the sprite turns -240 degrees about z each second.
        m_circular.transform.Rotate(0, 0, (float)(-1 * 360 * speed / 60 * Time.deltaTime));
    }
}

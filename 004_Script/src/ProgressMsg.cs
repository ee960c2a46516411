/*
 * Shows a short text tip at the last UI pointer position and removes it after a timeout. Show
 * creates the single instance if needed, moves it, sizes it to the text and restarts the shared
 * timer. Update destroys the object once the timer passes, and OnDestroy clears current so the
 * next Show builds a new one.
 */
using UnityEngine;

public class ProgressMsg : MonoBehaviour
{
    public static ProgressMsg current = null;
    private UILabel m_text;

    static public ProgressMsg Instance()
    {
        GameObject go = Instantiate(Resources.Load("ProgressMsg")) as GameObject;
        go.transform.SetParent(GameObject.Find("PanelForOverlay").transform);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        ProgressMsg ret = go.GetComponent<ProgressMsg>();
        ret.Init();
        return ret;
    }

    private static float _timer = 0.3f;

    static public void Show(string str = null, float timer = 0.3f)
    {
        if (current == null)
        {
            current = Instance();
            current.gameObject.SetActive(true);
        }

        current.transform.position = UICamera.lastWorldPosition;
        // Rounds the local position to whole units after placing the tip at the pointer's world
        // position.
        current.transform.localPosition = new Vector3(
            Mathf.RoundToInt(current.transform.localPosition.x),
            Mathf.RoundToInt(current.transform.localPosition.y),
            Mathf.RoundToInt(current.transform.localPosition.z)
            );

        if (str != null)
        {
            current.m_text.text = str;
            current.m_text.UpdateNGUIText();
            Vector2 size = NGUIText.CalculatePrintedSize( str );
            // The widget width is the printed text width plus 4; for example, 120 pixels of text
            // gives 124.
            current.GetComponent<UIWidget>().width = (int)( size.x + 4 );
        }
        _timer = timer;
        // Resetting the static elapsed time means each Show restarts the countdown of the existing
        // tip.
        deltaT = 0;
    }

    void OnDestroy()
    {
        current = null;
    }


    public void Init()
    {
        m_text = transform.Find("text").GetComponent<UILabel>();
    }

    static float deltaT = 0;
    void Update()
    {

        deltaT += Time.deltaTime;

        // For example, with the default 0.3, the tip is destroyed on the first frame more than 0.3
        // seconds after the last Show.
        if (deltaT > _timer)
        {
            Destroy(gameObject);
        }
    }
}

/*
 * Wires the "add" and "delete" child buttons of a viewport control to the public onClickAdd and
 * onClickDelete delegates. The IsEnableAdd and IsEnableDelete setters only take effect if called
 * before Start, because Start reads them once. A disabled button is destroyed immediately, and
 * removing add also moves the widget's top and bottom anchors to fixed offsets.
 */
using UnityEngine;

public class ViewportControl : MonoBehaviour
{
    public delegate void VoidDelegate();

    private bool isEnableAdd = true;
    private bool isEnableDelete = true;

    public ViewportControl.VoidDelegate onClickAdd;
    public ViewportControl.VoidDelegate onClickDelete;
    private GameObject addGo;
    private GameObject deleteGo;

    public bool IsEnableAdd
    {
        set
        {
            isEnableAdd = value;
        }
    }

    public bool IsEnableDelete
    {
        set
        {
            isEnableDelete = value;
        }
    }

    private void Start()
    {
        addGo = transform.Find("add").gameObject;
        deleteGo = transform.Find("delete").gameObject;

        // The delegates are read at click time, so handlers may be assigned after Start.
        addGo.GetComponent<UIEventListener>().onClick += delegate (GameObject obj)
        {
                    if (onClickAdd != null)
            {
                onClickAdd();
            }
        };
        deleteGo.GetComponent<UIEventListener>().onClick += delegate (GameObject obj)
        {
            if (onClickDelete != null)
            {
                onClickDelete();
            }
        };

        if (!isEnableAdd)
        {
            GetComponent<UIWidget>().topAnchor.absolute = 24;
            GetComponent<UIWidget>().bottomAnchor.absolute = -28;
            // Re-anchors any component on this object that handles UpdateAnchors, so the new
            // offsets apply at once. No error is raised if no component handles it.
            SendMessage("UpdateAnchors", SendMessageOptions.DontRequireReceiver);

            DestroyImmediate(addGo);
        }

        if (!isEnableDelete)
        {
            DestroyImmediate(deleteGo);
        }
    }
}

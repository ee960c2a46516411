/*
 * Drives the set import window. Start finds its child controls by path, wires their events and
 * restores the import options from preferences. The two option properties write back to
 * preferences and refresh the check buttons whenever their value changes. Edits to either number
 * field mark the preview as stale. A coroutine then waits until 20 frames pass with no further
 * edit before asking the preview area to load the set, so fast typing makes one request instead of
 * one per key. Import is raised through onClickImport from the button or from submitting either
 * field.
 */
using UnityEngine;
using System.Collections;
using System;

public class SetImportWindow : MonoBehaviour
{
    /// <summary>
    /// Set in Start so the preview area can reach this window to show or hide the warning.
    /// </summary>
    public static SetImportWindow Current = null;

    public delegate void VoidDelegate();

    /// <summary>
    /// Raised on import; while it is null, import clicks do nothing.
    /// </summary>
    public Action onClickImport;

    private SBButton m_intoSceneButton;

    private SBButton m_intoMyFolderButton;

    private SBButton m_withMinifigButton;

    private UIInput m_setNumberInput;

    private UIInput m_seqNumberInput;

    private UIButton m_closeBtn;

    private UIButton m_importBtn;

    private UILabel m_warningMsgLabel;

    private SetImport_PreviewArea m_previewArea;

    private bool m_isImportToScene = true;

    private bool m_isImportMinifigParts;

    /// <summary>
    /// Frame number of the last edit to either field, taken from Time.frameCount.
    /// </summary>
    private long m_lastSetNumChangedTime;

    /// <summary>
    /// True while an edit has not yet been sent to the preview area.
    /// </summary>
    private bool m_isSetNumChanged;

    /// <summary>
    /// 씬으로 임포트하는지 보조로 임포트하는지 여부
    /// 값이 바뀔 때 컨피그도 바꾼다.
    /// </summary>
    public bool IsImportToScene
    {
        get
        {
            return m_isImportToScene;
        }
        set
        {
            // The equality check stops a repeated assignment from rewriting preferences or
            // redrawing the buttons.
            if (m_isImportToScene != value)
            {
                m_isImportToScene = value;
                Preferences.Instance.BelleMexConfig.IsImportLegoSetToScene
                    = m_isImportToScene;
                updateRadioButtons();
            }
        }
    }

    /// <summary>
    /// 미니피그 부품도 임포트하는지 여부
    /// 값이 바뀔 때 컨피그도 바꾼다.
    /// </summary>
    public bool IsImportMinifigParts
    {
        get
        {
            return m_isImportMinifigParts;
        }
        set
        {
            if (m_isImportMinifigParts != value)
            {
                m_isImportMinifigParts = value;
                Preferences.Instance.BelleMexConfig.IsImportMinifigParts
                    = m_isImportMinifigParts;
                updateRadioButtons();
            }
        }
    }

    public string SetNumber
    {
        get
        {
            return m_setNumberInput.value;
        }
        set
        {
            m_setNumberInput.value = value;
        }
    }

    public string SeqNumber
    {
        get
        {
            return m_seqNumberInput.value;
        }
        set
        {
            m_seqNumberInput.value = value;
        }
    }

    private void updateRadioButtons()
    {
        // The scene and folder buttons are driven by one flag, so exactly one of them is checked.
        m_intoSceneButton.IsChecked = m_isImportToScene;
        m_intoMyFolderButton.IsChecked = !m_isImportToScene;
        m_withMinifigButton.IsChecked = m_isImportMinifigParts;
    }

    /// <summary>
    /// 이미지 가져오지 못했을 때 경고메시지를 보여주는지에 대한 값
    /// </summary>
    /// <param name="isShow"></param>
    public void showWarningMsg(bool isShow = true)
    {
        if (isShow)
        {
            m_warningMsgLabel.enabled = true;
        }
        else
        {
            m_warningMsgLabel.enabled = false;
        }
    }

    private void OnClickImport()
    {
        if (null != onClickImport)
        {
            onClickImport();
        }
    }

    /// <summary>
    /// The change is marked even without a preview area, but the edit frame is recorded only when
    /// one exists.
    /// </summary>
    void OnSetNumInputValueChanged()
    {
        m_isSetNumChanged = true;

        if (null == m_previewArea)
        {
            return;
        }

        //20프레임동안 변화 없으면 통신.
        m_lastSetNumChangedTime = Time.frameCount;
    }

    private IEnumerator UpdatePreview_CO()
    {
        while (true)
        {
            yield return null;

            if (this.gameObject == null)
            {
                yield break;
            }

            // Waits while nothing has changed or fewer than 20 frames have passed since the last
            // edit. For example, an edit on frame 100 is sent at frame 120 or later, and a further
            // edit on frame 110 pushes that to 130.
            if (m_isSetNumChanged == false
                || Time.frameCount < m_lastSetNumChangedTime + 20)
            {
                yield return null;
                continue;
            }
            m_previewArea.UpdatePreview(SetNumber, SeqNumber);
            // Cleared only after the request, so an edit made during the wait restarts the count
            // instead of being lost.
            m_isSetNumChanged = false;
        }
    }
    
    private void initEventHandler()
    {
        EventDelegate.Add(m_intoSceneButton.onClick, delegate ()
        {
            this.IsImportToScene = true;
        });

        EventDelegate.Add(m_intoMyFolderButton.onClick, delegate ()
        {
            this.IsImportToScene = false;
        });
        EventDelegate.Add(m_withMinifigButton.onClick, delegate ()
        {
            // The minifig button flips the flag on each click, whereas the scene and folder
            // buttons set a fixed value.
            this.IsImportMinifigParts = !this.IsImportMinifigParts;
        });

        // Pressing submit in either number field runs the same import as the button.
        EventDelegate.Add(m_setNumberInput.onSubmit, OnClickImport);
        EventDelegate.Add(m_seqNumberInput.onSubmit, OnClickImport);

        EventDelegate.Add(m_setNumberInput.onChange, OnSetNumInputValueChanged);
        EventDelegate.Add(m_seqNumberInput.onChange, OnSetNumInputValueChanged);

        EventDelegate.Add(m_closeBtn.onClick, delegate ()
        {
            Destroy(this.gameObject);
        });

        EventDelegate.Add(m_importBtn.onClick, OnClickImport);

        transform.Find("Contents").Find("ViewCatalogDesc").GetComponent<UIEventListener>().onClick 
        += delegate (GameObject obj) 
        {
            Application.OpenURL("https://www.privinex.com/catalogTree.asp?itemType=S");
        };
    }

    private void getChildComponents()
    {
        Transform   contentsTrasnform       = transform.Find("Contents");

        m_setNumberInput        = contentsTrasnform.Find("SetNumber").GetComponent<UIInput>();

        m_seqNumberInput        = contentsTrasnform.Find("SetSeq").GetComponent<UIInput>();

        m_intoSceneButton       = contentsTrasnform.Find("InSceneCheckButton").GetComponent<SBButton>();

        m_intoMyFolderButton    = contentsTrasnform.Find("AsFolderCheckButton").GetComponent<SBButton>();

        m_withMinifigButton     = contentsTrasnform.Find("Minifig Parts").GetComponent<SBButton>();

        m_closeBtn              = transform.Find("Title").Find("CloseButton").GetComponent<UIButton>();

        m_importBtn             = contentsTrasnform.Find("ImportBtn").GetComponent<UIButton>();

        m_warningMsgLabel       = contentsTrasnform.Find("WarningMsg").GetComponent<UILabel>();

        m_previewArea           = contentsTrasnform.Find("PreviewArea").GetComponent<SetImport_PreviewArea>();
    }

    private void Start()
    {
        Current = this;

        getChildComponents();

        initEventHandler();

        // Assigns the fields rather than the properties, so loading saved values does not write
        // them back to preferences; updateRadioButtons then shows them.
        this.m_isImportToScene
            = Preferences.Instance.BelleMexConfig.IsImportLegoSetToScene;

        this.m_isImportMinifigParts
            = Preferences.Instance.BelleMexConfig.IsImportMinifigParts;

        updateRadioButtons();

        // Focuses the set number field so typing can start at once.
        m_setNumberInput.isSelected = true;

        // The coroutine is started by name, so StopCoroutine with the same name can end it.
        StartCoroutine("UpdatePreview_CO");
    }

    private void Destroy()
    {
        Current = null;
    }
}

/*
 * Only one panel exists at a time: Instantiate destroys the previous one at once and records the
 * new one in s_current. Update polls CheckCompleteConditionMethod each frame, and Prev and Close
 * give up at once. Every exit goes through Leave, which runs OnHandleMissionFail only on a
 * give-up, before TutorialManager is told which step to show.
 */
using UnityEngine;

/// <summary>
/// The panel of one tutorial step. It watches the step's completion check each frame and moves on
/// when it passes; Next without the mission done only counts down the clicks still asked for, and
/// then gives up the step. Leaving a step unfinished calls its fail handler first.
/// </summary>
public class Tutorial_Mission : MonoBehaviour
{
    public delegate bool BoolDelegate();
    public delegate void VoidDelegate();

    public const string k_EventTag = "Tutorial";

    private static Tutorial_Mission s_current;

    public UIWidget m_Widget_Panel;
    public UITexture m_Texture_Image;
    public UILabel m_Label_Title;
    public UILabel m_Label_Desc;
    public UILabel m_Label_RemainingClick;
    public UIButton m_Button_Prev;
    public UIButton m_Button_Next;
    public UIButton m_Button_Close;

    public BoolDelegate CheckCompleteConditionMethod;
    public VoidDelegate OnHandleMissionFail;

    private int m_remainingClick;
    private bool m_isLeaving;
    private Tutorial_BlinkSprite m_blinkNext;

    public bool BlinkNextButton
    {
        get { return m_blinkNext != null; }
        set
        {
            // Setting true adds one blink over the Next button's widget; setting false destroys
            // it.
            if (value && m_blinkNext == null)
                m_blinkNext = Tutorial_BlinkSprite.Instantiate(m_Button_Next.GetComponent<UIWidget>());
            else if (!value && m_blinkNext != null)
            {
                Destroy(m_blinkNext.gameObject);
                m_blinkNext = null;
            }
        }
    }

    /// <summary>
    /// yPosOfMissionPanel is the panel's place from the top of the screen, 0 to 1. A null image
    /// shows none; images are read from Resources/Tutorial.
    /// </summary>
    public static Tutorial_Mission Instantiate(float yPosOfMissionPanel, string image, string title, string desc,
        bool isNeedToShowPrevButton, int numberOfShowingRemainingClick, bool isNeedToShowNextButton)
    {
        // DestroyImmediate, not Destroy, so the old panel is gone before the new one is created.
        if (s_current != null)
            DestroyImmediate(s_current.gameObject);

        Tutorial_Mission script = Tutorial_Dialog.Create<Tutorial_Mission>("Tutorial/Tutorial_Mission");
        // 0.5 minus the fraction gives the offset from the screen's centre: at 0.25 on a
        // 1000-pixel-high screen, the panel sits 250 above centre.
        script.m_Widget_Panel.transform.localPosition = new Vector3(0f, Screen.height * (0.5f - yPosOfMissionPanel), 0f);

        script.m_Texture_Image.gameObject.SetActive(image != null);
        if (image != null)
            script.m_Texture_Image.mainTexture = Resources.Load<Texture2D>("Tutorial/" + image);
        script.m_Label_Title.text = title;
        script.m_Label_Desc.text = desc;

        script.m_Button_Prev.gameObject.SetActive(isNeedToShowPrevButton);
        script.m_Button_Next.gameObject.SetActive(isNeedToShowNextButton);
        script.m_remainingClick = numberOfShowingRemainingClick;
        script.m_Label_RemainingClick.gameObject.SetActive(false);

        s_current = script;
        return script;
    }

    private void Start()
    {
        EventDelegate.Add(m_Button_Prev.onClick, OnClickPrev);
        EventDelegate.Add(m_Button_Next.onClick, OnClickNext);
        EventDelegate.Add(m_Button_Close.onClick, OnClickClose);
    }

    private void Update()
    {
        if (!m_isLeaving && CheckCompleteConditionMethod != null && CheckCompleteConditionMethod())
        {
            // Leave comes first, so s_current no longer points here when the next panel is
            // instantiated, and that panel does not destroy this one during this call.
            Leave(false);
            TutorialManager.Instance.GoToNextTutorial();
        }
    }

    private void OnClickNext()
    {
        // With no check method there is no countdown. With 2 clicks asked, the first Next shows "2
        // more times", the second shows "1 more time", and the third leaves as a failure.
        if (CheckCompleteConditionMethod != null && !CheckCompleteConditionMethod() && m_remainingClick > 0)
        {
            m_Label_RemainingClick.gameObject.SetActive(true);
            m_Label_RemainingClick.text = string.Format("Complete the mission, or click Next {0} more time{1} to skip it.", m_remainingClick, m_remainingClick > 1 ? "s" : "");
            m_remainingClick--;
            return;
        }

        Leave(true);
        TutorialManager.Instance.GoToNextTutorial();
    }

    private void OnClickPrev()
    {
        Leave(true);
        TutorialManager.Instance.GoToPreviousTutorial();
    }

    private void OnClickClose()
    {
        Leave(true);
        TutorialManager.Instance.Finish();
    }

    private void Leave(bool isFail)
    {
        // Destroy takes effect only at the end of the frame, so this flag keeps Update from
        // passing the check and moving on a second time.
        m_isLeaving = true;
        if (isFail)
            OnHandleMissionFail?.Invoke();
        if (s_current == this)
            s_current = null;
        Destroy(gameObject);
    }
}

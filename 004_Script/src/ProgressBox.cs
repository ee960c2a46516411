/*
 * Shows a modal progress dialog loaded from Resources, with a text line, a bar and a "current /
 * total ( percent % )" label; the static current field allows only one at a time. Instance creates
 * and initializes it; callers then push progress through setProgressInfo or the TotalCount,
 * CurrentCount and Text properties, and finish with Complete. The property setters only mark the
 * box as changed, and Update copies the values to the labels once per frame. Update then advances
 * a small state machine: wait about a second before showing unless shown at once, show the panel
 * and collider, hold on abort, and destroy itself some time after completion. OnDestroy clears
 * current and removes the "ProgressBox" event filter.
 */
using System;
using Script.UI_Script.PopUpDialog;
using UnityEngine;

public class ProgressBox : MonoBehaviour, IProgressBox
{
    public delegate void VoidDelegate();
    /// <summary>
    /// Invoked when the close control is clicked, after State becomes Abort. It is only wired when
    /// abort is allowed.
    /// </summary>
    public VoidDelegate onAbort = null;


    /// <summary>
    /// The live box, or null. Instance does nothing while it is set; OnDestroy and the Completed
    /// branch of Update clear it.
    /// </summary>
    public static ProgressBox current;

    /// <summary>
    /// The arguments are the current count, the total count and the percent, right-aligned in three
    /// characters.
    /// </summary>
    private const string NUMBER_INFO_FORMAT = "{0} / {1} ( {2,3:d} % )";
    private Transform trsContents;
    private UIPanel contetnsPanel;
    private Collider collider;
    private UILabel labelTextInfo;
    private UILabel labelNumberInfo;
    private UIProgressBar progressBar;
    /// <summary>
    /// Key given at creation. Complete only acts when called with an equal key, so null matches
    /// null.
    /// </summary>
    private string _initiatorKey;

    private GameObject close_Go;
    public static void Instance( Boolean allowAbort = true, Boolean showImmediate = true, int depth = 13, string initiatorKey = null )
    {
        if( current != null )
        {
            // A second request while a box exists is ignored, including its options and initiator
            // key.
            return;     // 表示中は新しい物は作らないほうが良い気がする
        }
        GameObject go = Instantiate( Resources.Load( "ProgressBox" ) ) as GameObject;
        GameObject PanelOverlay = GameObject.Find( "PanelForOverlay" );
        if( PanelOverlay != null )
        {
            go.transform.SetParent(PanelOverlay.transform);
        }
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        current = go.GetComponent<ProgressBox>();
        current.init( allowAbort, showImmediate, depth, initiatorKey );
    }

    public bool IsAborted
    {
        get { return State == ProgressBoxStateT.Abort; }
    }

    private long mTotalCount = 0;
    public long TotalCount
    {
        get { return mTotalCount; }
        set
        {
            if( mTotalCount != value )
            {
                // Only a real change raises m_isChanged, so Update redraws at most once per frame
                // however often this is set.
                m_isChanged = true;
                mTotalCount = value;
            }
        }
    }
    private long mCurrentCount = 0;
    public long CurrentCount
    {
        get { return mCurrentCount; }
        set
        {
            if( mCurrentCount != value )
            {
                m_isChanged = true;
                mCurrentCount = value;
            }
        }
    }
    private string mText = "";
    public string Text
    {
        get { return mText; }
        set
        {
            if( mText != value )
            {
                m_isChanged = true;
                mText = value;
            }
            mText = value;
        }
    }

    public ProgressBoxStateT State
    {
        get;
        private set;
    }
    /// <summary>
    /// The prefab must contain children named "Contents", "Text Information", "Number Info",
    /// "Progress Bar" and "Close".
    /// </summary>
    public void getComponents()
    {
        collider = transform.GetComponent<Collider>();
        trsContents = transform.Find( "Contents" );
        contetnsPanel = trsContents.GetComponent<UIPanel>();
        labelTextInfo = trsContents.Find( "Text Information" ).GetComponent<UILabel>();
        labelNumberInfo = trsContents.Find( "Number Info" ).GetComponent<UILabel>();
        progressBar = trsContents.Find( "Progress Bar" ).GetComponent<UIProgressBar>();
        close_Go = trsContents.Find( "Close" ).gameObject;
    }

    /// <summary>
    /// 進捗を指定する。処理中に数千回以上呼ぶと重い処理が発生するので推奨しない。
    /// </summary>
    /// <param name="inputProgressNum"></param>
    /// <param name="inputTotalNum"></param>
    /// <param name="textInfo">処理名</param>
    public void setProgressInfo( int inputProgressNum, int inputTotalNum, string textInfo )
    {
        Text = textInfo;
        // Unlike the properties, this path writes the fields directly and redraws the bar and
        // number label at once instead of waiting for Update.
        setCurrentPercentage( inputProgressNum, inputTotalNum );
        UpdatePercentage();
    }

    /// <summary>
    /// 処理名を変更せずに進捗を指定する
    /// </summary>
    public void setProgressInfo( int inputProgressNum, int inputTotalNum )
    {
        setCurrentPercentage( inputProgressNum, inputTotalNum );
        UpdatePercentage();
    }

    public void setProgressInfo( string textInfo )
    {
        Text = textInfo;
    }
    // 値を更新するだけ
    void setCurrentPercentage( long inputProgressNum, long inputTotalNum )
    {
        mCurrentCount = inputProgressNum;
        mTotalCount = inputTotalNum;
    }

    void UpdatePercentage()
    {
        // Zero progress shows an empty bar. For example, 3 of 4 gives 0.75 and the label "3 / 4 (
        // 75 % )".
        progressBar.value = mCurrentCount == 0 ? 0f : mCurrentCount / (float)mTotalCount;
        labelNumberInfo.text = string.Format( NUMBER_INFO_FORMAT, mCurrentCount, mTotalCount, (int)( progressBar.value * 100 ) );
    }
    void setTextInfo( string textInfo )
    {
        if( labelTextInfo == null )
        {
            return;
        }
        labelTextInfo.text = textInfo;
    }

    /// <summary>
    /// 処理が完了したら呼び、しばらくしてから閉じる
    /// </summary>
    /// <returns>常にTrue</returns>
    public bool Complete(string initiatorKey = null)
    {
        // A call with a different key is ignored but still returns true, so the box stays open for
        // its own initiator.
        if (_initiatorKey != initiatorKey)
        {
            return true;
        }
        // Only the state changes here. Update destroys the box once 1.5 seconds have passed since
        // m_initializedTimeInSec.
        State = ProgressBoxStateT.Completed;
        return true;
    }

    public void init( Boolean allowAbort, Boolean showImmediate = true, int depth = 13, string initiatorKey = null )
    {
        _initiatorKey = initiatorKey;
        if( showImmediate )
        {
            // With showImmediate the event filter is added here; otherwise Update adds it when the
            // one-second wait ends.
            UICamera.filterEventNotifyByTag.Add( "ProgressBox" );
        }
        m_initializedTimeInSec = Time.time;
        State = ProgressBoxStateT.WaitToInstantiate;
        getComponents();
        // The contents stay hidden until Update reaches the Show state.
        contetnsPanel.enabled = false;
        contetnsPanel.depth = depth;
        if( allowAbort )
        {
            close_Go.SetActive( true );
            close_Go.GetComponent<UIEventListener>().onClick += delegate ( GameObject obj )
            {
                Debug.Log( "OnClick Close" );
                State = ProgressBoxStateT.Abort;
                if (onAbort != null)
                {
                    onAbort();
                }
            };
        }
        else
        {
            close_Go.SetActive( false );
        }

        setProgressInfo(0,1,"Initializing...");

        if( showImmediate )
        {
            State = ProgressBoxStateT.Show;
            // Setting -1 makes every later timing check pass at once, so after Complete the box is
            // destroyed on the next Update.
            m_initializedTimeInSec = -1;// 直ちに判定する。
            // Calling Update directly enables the panel and collider in this same frame.
            Update();
        }
    }

    void OnDestroy()
    {
        current = null;
        UICamera.filterEventNotifyByTag.Remove( "ProgressBox" );
    }

    /// <summary>
    /// Time of init, or -1 in immediate mode and after an abort. Both the 1.0 s show delay and the
    /// 1.5 s completion delay count from it.
    /// </summary>
    float m_initializedTimeInSec;
    bool m_isChanged = false;

    void Update()
    {
        if( m_isChanged )
        {
            m_isChanged = false;
            setTextInfo( mText );
            UpdatePercentage();
        }
        switch( State )
        {
            case ProgressBoxStateT.WaitToInstantiate:
                // For example, a box created at time 10 without immediate display is shown after
                // 11; if Complete is called at 10.5, the box is destroyed after 11.5.
                if( m_initializedTimeInSec + 1.0f < Time.time )
                {
                    UICamera.filterEventNotifyByTag.Add( "ProgressBox" );
                    State = ProgressBoxStateT.Show;
                }
                break;
            case ProgressBoxStateT.Show:
                if( !contetnsPanel.enabled )
                {
                    contetnsPanel.enabled = true;
                }
                if( !collider.enabled )
                {
                    collider.enabled = true;
                }
                break;
            case ProgressBoxStateT.Abort:
                // Makes a later Complete destroy the box on the next frame.
                m_initializedTimeInSec = -1;
                break;
            case ProgressBoxStateT.Completed:
                if( m_initializedTimeInSec + 1.5f < Time.time )
                {
                    DestroyImmediate( gameObject );
                    current = null;
                }
                break;
        }
    }
}

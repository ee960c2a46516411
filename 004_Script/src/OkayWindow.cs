/*
 * Builds a modal message box from a Resources prefab, fills in its title, message and button text,
 * and reports the user's choice through OnSubmit. The static factories load the prefab and parent
 * it under the overlay panel when one exists. CreateWindow then sizes the message area and keeps
 * dragging inside the UI root's panel. Start registers the "PopUpMessage" event filter, wires the
 * Okay and close clicks and shows the overlay shadow; OnDestroy removes the filter and hides the
 * shadow, so the two must stay paired. Both clicks end in OnClickOkay, which calls OnSubmit with
 * true for Okay and false for close, then destroys the window.
 */
using Script;
using System;
using UnityEngine;

public class OkayWindow : MonoBehaviour
{
    public delegate void BoolDelegate( bool result );

    /// <summary>
    /// Called once, just before the window is destroyed: with true when Okay is clicked, or false
    /// when the close control is clicked. It may be left null.
    /// </summary>
    public BoolDelegate OnSubmit;
    [SerializeField] UIPanel panelMain = null;
    [SerializeField] UIWidget widgetMain = null;
    [SerializeField] UIWidget widgetOkay = null;
    [SerializeField] UILabel labelTitle = null;
    [SerializeField] UILabel labelMsg = null;
    [SerializeField] UILabel labelOkay = null;
    [SerializeField] UIButton buttonOkay = null;
    [SerializeField] UIEventListener eventListenerClose = null;
    /// <summary>
    /// Extra pixels between message lines. AdjustHeight uses it both for the label spacing and for
    /// the height it adds per line.
    /// </summary>
    int SpaceY;
    public static OkayWindow Instantiate( String msg = "", String title = "", Boolean center = false, String buttonText = null, int spaceY = 0 )
    {
        OkayWindow window = CreateWindow( CreateWindowGameObject( "UI Elements/OkayWindow" ), msg, title, center, buttonText, spaceY );
        return window;
    }
    /// <summary>
    /// Same as Instantiate, but loads the wide-button prefab.
    /// </summary>
    public static OkayWindow InstantiateWithWideButton( String msg = "", String title = "", Boolean center = false, String buttonText = null, int spaceY = 0 )
    {
        OkayWindow window = CreateWindow( CreateWindowGameObject( "UI Elements/WideButtonOkayWindow" ), msg, title, center, buttonText, spaceY );
        return window;
    }
    private static GameObject CreateWindowGameObject( String path )
    {
        GameObject retVal;

        // When the overlay panel is absent, the window is created at the scene root instead.
        GameObject PanelOverlay = GameObject.Find( "PanelForOverlay" );
        if( PanelOverlay == null )
        {
            retVal = Instantiate(Resources.Load( path )) as GameObject;
        }
        else
        {
            retVal = Instantiate(Resources.Load( path ), PanelOverlay.transform) as GameObject;
        }
        return retVal;
    }
    static OkayWindow CreateWindow( GameObject windowObj, String msg = "", String title = "", Boolean center = false, String buttonText = null, int spaceY = 0 )
    {
        // GameObjectにOkayWindow, UIDragObjectが貼ってあるので取得する
        OkayWindow window = windowObj.GetComponent<OkayWindow>();
        // SpaceY must be set before Text, because the Text setter runs AdjustHeight, which reads
        // it.
        window.SpaceY = spaceY;
        // An empty or null argument leaves the prefab's own title, message or button text in
        // place.
        if( !String.IsNullOrEmpty( msg ) )
        {
            // メッセージをセット
            window.Text = msg;
        }
        if( !String.IsNullOrEmpty( title ) )
        {
            // タイトルをセット
            window.Title = title;
        }
        if( !String.IsNullOrEmpty( buttonText ) )
        {
            // ボタンテキストをセット
            window.ButtonText = buttonText;
        }
        // 表示の位置を調整
        windowObj.transform.localScale = Vector3.one;
        windowObj.transform.localPosition = Vector3.zero;
        // パネルの外にドラッグできないようにドラッグオブジェクトの制限をいじる
        UIDragObject dragObj = windowObj.GetComponent<UIDragObject>();
        dragObj.restrictWithinPanel = true;
        dragObj.contentRect = windowObj.GetComponent<UIWidget>();
        // Dragging is confined to the panel of the first UIRoot in UIRoot.list.
        dragObj.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
        // 中央揃えにする場合
        if( center )
        {
            window.labelMsg.alignment = NGUIText.Alignment.Center;
        }
        return window;
    }
    public String Title
    {
        set { labelTitle.text = value; }
    }
    public String Text
    {
        set 
        { 
            labelMsg.text = value;
            AdjustHeight();
        }
    }
    public String ButtonText
    {
        set 
        { 
            labelOkay.text = value;
            AdjustButtonWidth( value );
        }
    }
    void AdjustButtonWidth( String text )
    {
        // Loads this label's font settings into NGUIText, so CalculatePrintedSize below measures
        // with them.
        labelOkay.UpdateNGUIText();
        // 幅を計算する
        // LeftAnchorはボタンの左側なので負の値が増えて行けばボタンは広がっていく
        widgetOkay.leftAnchor.absolute = -(int)(NGUIText.CalculatePrintedSize( labelOkay.text ).x + 16 + 32);
        // Asks the components on this object to re-apply their anchors so the new offset takes
        // effect.
        SendMessage( "UpdateAnchors" );
    }
    void AdjustHeight()
    {
        int maxLineCount = 0;
        // Each newline-separated segment counts as ceil(length / 45) lines, and an empty segment
        // counts as zero. For "Hi\n" followed by 50 characters this gives 1 + 2 = 3 lines.
        foreach( var s in labelMsg.text.Split( '\n' ) ) // 改行で区切る
        {
            maxLineCount += (int)Mathf.Ceil( s.Length / 45.0f ); // 基本的に1行は45文字としてあまりは1で扱う
        }
        // At least one line is always reserved, even for an empty message.
        labelMsg.maxLineCount = Mathf.Max( 1, maxLineCount );
        // 1行14pixelくらいを足すように
        labelMsg.bottomAnchor.absolute = -60 - labelMsg.maxLineCount * ( 14 + SpaceY );

        labelMsg.spacingY = SpaceY;
        widgetMain.height = 120 + labelMsg.maxLineCount * ( 14 + SpaceY );
        SendMessage( "UpdateAnchors" );
    }
    void OnClickOkay(bool isCancel = false)
    {
        if (OnSubmit != null)
        {
            OnSubmit(!isCancel);
        }
        Destroy(gameObject);
    }
    void OnDestroy()
    {
        UICamera.filterEventNotifyByTag.Remove( "PopUpMessage" );
        PanelForOverlay.HideShadow();
    }
    void Start()
    {
        UICamera.filterEventNotifyByTag.Add( "PopUpMessage" );
        EventDelegate.Add( buttonOkay.onClick, delegate () { OnClickOkay(); } );
        eventListenerClose.onClick += delegate ( GameObject obj ) { OnClickOkay(true); };
        PanelForOverlay.ShowShadow();
    }
}

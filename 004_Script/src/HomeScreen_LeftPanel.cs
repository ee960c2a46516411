/*
 * Wires the home screen side panel's buttons to start a new model, open or import a file, start
 * the tutorial, or open the help and forum pages in the browser. It also toggles the stored
 * show-on-start setting through a checkbox. New build closes the home screen at once, while open
 * and import close it only from the callback passed to whichever menu handler exists.
 */
using UnityEngine;
using Script.PriviNex.Analytics;

public class HomeScreen_LeftPanel : MonoBehaviour {

	public SBButton m_Button_Help;
	public SBButton m_Button_UserForum;
	
	public SBButton m_Button_Tutorial;
	
	public SBButton m_Button_New;
	public SBButton m_Button_Open;
	public SBButton m_Button_Import;

	public UIEventListener m_checkBoxEventListener;

	public UISprite m_checkBoxSprite;
	

	//=================================about button event===========
	void OnClickStartNewBuild(){
		// The empty model is created before the home screen closes.
		BelleMex.Instance.newEmptyModel();
		HomeScreen.Current.HandleClose( false );
	}
	void OnClickOpenFile(){
		// MenuHandler.Current is tried first and Ins_MenuHandler.Current is the fallback; if both
		// are null, the click does nothing and the home screen stays open.
		if( MenuHandler.Current != null ){
			MenuHandler.Current.handleMenuSelection( "Open IO File" , () => {
				HomeScreen.Current.HandleClose( false );
			},true);
		}
		else if( Ins_MenuHandler.Current != null ){
			Ins_MenuHandler.Current.handleMenuSelection( "Open IO File" , () => {
				HomeScreen.Current.HandleClose( false );
			},true);
		}
	}
	/// <summary>
	/// Same pattern as OnClickOpenFile, but requests "Open File" instead of "Open IO File".
	/// </summary>
	void OnClickImportLDDLDraw(){
		if( MenuHandler.Current != null ){
			MenuHandler.Current.handleMenuSelection( "Open File" , () => {
				HomeScreen.Current.HandleClose( false );
			},true);
		}
		else if( Ins_MenuHandler.Current != null ){
			Ins_MenuHandler.Current.handleMenuSelection( "Open File" , () => {
				HomeScreen.Current.HandleClose( false );
			},true);
		}
	}
	void OnClickTutorial(){
		TutorialManager.Instance.StartTutorial();

		EventTrackingHelper.Instance.ReportFeatureUsage("Tutorial", "enter from home screen");
		
	}
	void OnClickStudioHelp(){		
		Application.OpenURL("https://help.example");
	}
	void OnClickUserForum(){		
		Application.OpenURL("https://forum.example/");
	}
	//=================================about component==============
	void UpdateCheckBoxShowOnStart(){
		// Shows the checked sprite only when the setting is exactly true.
		if( Preferences.Instance.BelleMexConfig.ShowWelcomeScreenOnStart == true ){
			m_checkBoxSprite.spriteName = "checkbox-checked";
		}else{
			m_checkBoxSprite.spriteName = "checkbox-unchecked";
		}
	}
	//================================about init event========================
	void InitEventListener(){
		EventDelegate.Add(m_Button_New.onClick, OnClickStartNewBuild);
		EventDelegate.Add(m_Button_Open.onClick, OnClickOpenFile);
		EventDelegate.Add(m_Button_Import.onClick, OnClickImportLDDLDraw);
		EventDelegate.Add(m_Button_Help.onClick, OnClickStudioHelp );
		EventDelegate.Add(m_Button_UserForum.onClick, OnClickUserForum );
		EventDelegate.Add(m_Button_Tutorial.onClick, OnClickTutorial );
		
		// Flips the stored setting and then redraws the sprite from it, so the sprite always
		// follows the preference.
		m_checkBoxEventListener.onClick += (GameObject obj) =>{
						bool v = ! Preferences.Instance.BelleMexConfig.ShowWelcomeScreenOnStart;
						Preferences.Instance.BelleMexConfig.ShowWelcomeScreenOnStart = v;
						UpdateCheckBoxShowOnStart();
					};
	}
	void InitComponents(){
		UpdateCheckBoxShowOnStart();
	}
	// Use this for initialization
	void Start () {
		// The sprite is set from the preference before the click handlers are attached.
		InitComponents();
		InitEventListener();
	}
	
}

/*
 * Shows the Instruction Maker preferences window and closes it through OK or the title bar close
 * button. Instantiate loads the prefab from Resources, parents it under the PanelForOverlay object
 * at unit scale and zero position, and lets it be dragged by its title only inside the first
 * UIRoot's panel. OK runs the static onOkay hook and destroys the window. Close destroys it
 * straight away when IsChanged is false; otherwise it asks whether to save and runs onOkay or
 * onCancel before destroying. The hooks are static and so shared by all instances, and Current
 * points to the window between Start and OnDestroy.
 */
using UnityEngine;

/*
 * Ins_PreferencesWindow.cs
 * 
 * to be used for Preferences in the Instruction Maker
 */

public class Ins_PreferencesWindow : MonoBehaviour
{
	public delegate void VoidDelegate();
	
	public static VoidDelegate onOkay;
	public static VoidDelegate onCancel;

	public static Ins_PreferencesWindow Current;
	
	public bool IsChanged { get; set; }

	public static Ins_PreferencesWindow Instantiate()
	{
		GameObject obj = ( GameObject )Instantiate( Resources.Load( "InstructionMaker/Ins_PreferencesWindow" ) );
		
		obj.transform.SetParent( GameObject.Find( "PanelForOverlay" ).transform );
		
		obj.transform.localScale = Vector3.one;
		obj.transform.localPosition = Vector3.zero;

		UIDragObject dragObject = obj.transform.Find("Title").GetComponent<UIDragObject>();
		
		dragObject.restrictWithinPanel = true;
		dragObject.contentRect = obj.GetComponent<UIWidget>();
		dragObject.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
		
		return obj.GetComponent < Ins_PreferencesWindow > ();
	}

	public void OnHandleOkay()
	{
		if ( onOkay != null )
		{
			onOkay();
		}

		Destroy( gameObject );
	}

	public void OnHandleClose()
	{
		if ( !IsChanged )
		{
			Destroy( gameObject );
			return;
		}
		
		SaveNoCancelMessageDialog dlg = SaveNoCancelMessageDialog.Instantiate();
		
		dlg.Text = "Do you want to save any changes?";
		dlg.onSubmit += ( bool isSave ) =>
		{
			if ( isSave )
			{
				if ( onOkay != null )
				{
					onOkay();
				}
				
				
			}
			else
			{
				if ( onCancel != null )
				{
					onCancel();
				}
			}
			
			Destroy( gameObject );
		};
	}
	
	#region PRIVATE METHODS

	private void initEventListener()
	{
		EventDelegate.Add( transform.Find( "Title" ).Find( "CloseButton" ).GetComponent < UIButton > ().onClick, OnHandleClose );

		EventDelegate.Add( transform.Find( "Contents" ).Find( "Okay" ).GetComponent < UIButton > ().onClick, OnHandleOkay );
	}
    
	#endregion
    
	// Use this for initialization
	void Start()
	{
		initEventListener();

		Current = this;
	}

	void OnDestroy()
	{
		IsChanged = false;

		Current = null;
	}
}

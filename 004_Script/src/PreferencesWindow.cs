/*
 * Hosts the main preferences window and turns its OK and close buttons into OnOkay or OnCancel
 * calls, each followed by destroying the window. The isClosed flag makes those calls and Destroy
 * happen at most once, even when clicks or the save dialog's answer arrive after the window has
 * started closing. A changed window asks to save first, and isDialogOpen keeps a second close from
 * opening another dialog. PreferencesWindow_Factory lets Zenject create instances.
 */
using UnityEngine;
using Zenject;

public class PreferencesWindow : MonoBehaviour
{
	[SerializeField] private UIScrollBar generalScrollBar;

	public delegate void VoidDelegate();

	public VoidDelegate OnOkay;
	public VoidDelegate OnCancel;

	public bool IsChanged { get; set; }

	private bool isDialogOpen;
	private bool isClosed;

	public void OnHandleOkay()
	{
		if ( isClosed )
		{
			return;
		}
		isClosed = true;
		OnOkay?.Invoke();
		Destroy(gameObject);
	}

	/// <summary>
	/// While the dialog is open the window stays alive, but pressing close again opens no other
	/// dialog.
	/// </summary>
	public void OnHandleClose()
	{
		if ( isClosed || isDialogOpen )
		{
			return;
		}

		if ( !IsChanged )
		{
			isClosed = true;
			Destroy( gameObject );
			return;
		}
		
		isDialogOpen = true;
		SaveNoCancelMessageDialog dlg = SaveNoCancelMessageDialog.Instantiate();
		
		dlg.Text = "Do you want to save any changes?";
		dlg.onSubmit += ( bool isSave ) =>
		{
			if ( isClosed )
			{
				return;
			}
			isClosed = true;

			if ( isSave )
			{
				OnOkay?.Invoke();
			}
			else
			{
				OnCancel?.Invoke();
			}
			
			Destroy( gameObject );
		};
		// Cancelling the dialog lets close ask again.
		dlg.onCancel += ( bool _ ) => isDialogOpen = false;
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
	}

	void OnDestroy()
	{
		IsChanged = false;
	}
}

public class PreferencesWindow_Factory : PlaceholderFactory<PreferencesWindow>
{
}

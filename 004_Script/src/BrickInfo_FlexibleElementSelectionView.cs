/*
 * Shows a "Flexing <model>: <description>" line while a flexible part is being edited. Awake finds
 * the child label named "BrickInfo" and subscribes changeInfo to the flexible-brick manager's
 * activate and deactivate events, so the label is rebuilt on both transitions.
 */
using UnityEngine;
using System;

public class BrickInfo_FlexibleElementSelectionView : MonoBehaviour {
	private UILabel labelBrickInfo;

	private String strBricksInfo = "";
	
	private void getComponents()
	{
		labelBrickInfo = transform.Find ("BrickInfo").GetComponent<UILabel> ();
	}
	
	private void initEventHandler()
	{
		FlexibleBrickManager.Instance.onActivate += changeInfo;
		FlexibleBrickManager.Instance.onDeactivate += changeInfo;
	}

	// Use this for initialization
	void Awake () {
		getComponents();
		initEventHandler();
	}
	
	void Start () {
		
	}
	
	/// <summary>
	/// Removes the two handlers that initEventHandler added.
	/// </summary>
	void Destory()
	{
		FlexibleBrickManager.Instance.onActivate -= changeInfo;
		FlexibleBrickManager.Instance.onDeactivate -= changeInfo;
	}
	
	public void changeInfo () {

		LDrawPart headerBrick = SelectionManager.Instance.HeaderBrick;

		if (labelBrickInfo != null) 
		{
			getInfo();
			labelBrickInfo.text = strBricksInfo;
		}
	}
	
	private void getInfo()
	{
		// The text is rebuilt only for a single selection; otherwise the previous string is shown
		// again.
		if (SelectionManager.Instance.SelectingList.Count != 1)
			return;

		strBricksInfo = "Flexing " + SelectionManager.Instance.SelectingList [0].Model.ModelName + ": " + SelectionManager.Instance.SelectingList [0].Model.Description;
	}
}

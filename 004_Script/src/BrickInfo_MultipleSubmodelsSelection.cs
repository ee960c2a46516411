/*
 * Serves the panel for a selection of several submodels, showing their count and size. It offers
 * create, release, link and mirror-copy actions. Awake wires the buttons. changeInfo refreshes the
 * label and enables the link button only when the selected submodels do not all share one model.
 * Linking calls changeInfo again, so the button reflects the new state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

public class BrickInfo_MultipleSubmodelsSelection : MonoBehaviour {

	private String strBricksInfo = "";
	private String strStepCount = "";
	
	public UIButton btnCreateIntoSubmodel;
	public UIButton btnReleaseSubmodels;
	public UIButton btnLinkSubmodels;
	public UIButton btnMirroredCopy;

	public UILabel labelBricksInfo;

	#region <---- Create into Submodel ----> 
	
	private void initEventHandler()
	{
		EventDelegate.Add(btnCreateIntoSubmodel.onClick, OnClickSubmodel);
		EventDelegate.Add(btnReleaseSubmodels.onClick, OnClickReleaseSubmodel);
		EventDelegate.Add(btnLinkSubmodels.onClick, OnClickLinkSubmodel);
		EventDelegate.Add (btnMirroredCopy.onClick, () => 
		{
			CopyNPasteManager.Instance.mirroredPaste();
		});
	}
	
	
	#endregion
	
	// Use this for initialization
	void Awake () {
		initEventHandler();
	}
	
	public void changeInfo()
	{
		if ( labelBricksInfo != null )
		{
			getInfo();
			strBricksInfo += " Submodels selected";

			Vector3 extent = SelectionManager.Instance.getBoundsOfSelectingBricks().extents;
			strBricksInfo += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (extent.x - 0.1f)/10f, (extent.y - 0.1f)/10f, (extent.z - 0.1f)/10f);

			labelBricksInfo.text = strBricksInfo;
		}

		// Every item from index 1 is compared with item 0's Model. If all match, the button is
		// disabled; any difference enables it. With zero or one item, the loop does not run and
		// the button is disabled. The enabled check skips SetState when the button is already in
		// the wanted state.
		bool btnEnableState = btnLinkSubmodels.enabled;
		bool linkable = true;

		for (int i=1; i<SelectionManager.Instance.SelectingCount; ++i)
		{
			if (SelectionManager.Instance.SelectingList[i].Model != SelectionManager.Instance.SelectingList[0].Model)
			{
				linkable = false;
				break;
			}
		}
		if (linkable)
		{
			if (btnEnableState == true)
			{
				btnLinkSubmodels.enabled = false;
				btnLinkSubmodels.SetState(UIButtonColor.State.Disabled, false);
			}
		}
		else
		{
			if (btnEnableState == false)
			{
				btnLinkSubmodels.enabled = true;
				btnLinkSubmodels.SetState(UIButtonColor.State.Normal, false);
			}
		}
	}
	
	private void getInfo()
	{
		if (SelectionManager.Instance.SelectingList.Count <= 1)
			return;
		
		strBricksInfo = (SelectionManager.Instance.SelectingList.Count).ToString ();

		List<LDrawStep> selectedSteps = new List<LDrawStep>();
		foreach (LDrawPart item in SelectionManager.Instance.SelectingList)
		{
			if ( selectedSteps.Contains(item.ParentStep) == false ) 
				selectedSteps.Add(item.ParentStep);
		}

		strStepCount = selectedSteps.Count.ToString ();
	}

	private void OnClickReleaseSubmodel()
	{
		// Releases all selected submodels in sorted order and passes whether Shift is held.
		BelleMexWrapper.Instance.partsOutSubmodels(SelectionManager.Instance.SortedSelectingList, true, KeyboardShortCutManager.IsShift, true);
	}

	private void OnClickLinkSubmodel()
	{
		BelleMexWrapper.Instance.linkSelectingSubModels(true);
		changeInfo ();
	}

	private void OnClickSubmodel()
	{
		Debug.Log("MAKE a Submodel from selected bricks!!");
		BelleMexWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
	}
}

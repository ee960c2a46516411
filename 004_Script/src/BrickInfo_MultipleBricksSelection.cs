/*
 * Drives the status panel shown when several parts are selected. It displays the part count, a
 * combined price when every part is priced, and the selection's size. It also provides buttons for
 * creating a submodel, replacing, mirror-copying and merging. Awake wires the buttons, and Zenject
 * supplies the submodel service through Init. changeInfo rebuilds the label and decides whether
 * the merge button is visible.
 */
using Script.BLObjects;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using Script.PriviNex.Analytics;
using Script.UndoRedo;
using Debug = UnityEngine.Debug;

public class BrickInfo_MultipleBricksSelection : MonoBehaviour {

	private String strBricksInfo = "";
	private String strStepCount = "";
	
	public UIButton btnCreateIntoSubmodel;
	public UIButton btnMirroredCopy;
	public UIButton btnReplaceAll;
	public UILabel labelBricksInfo;
	[SerializeField]
	UIButton _mergeButton;
	
	/// <summary>
	/// Assigned only by the injected Init; OnClickMerge depends on it being set first.
	/// </summary>
	private Script.Services.ISubmodelService _submodelService;

	#region <---- Create into Submodel ----> 
	
	private void initEventHandler()
	{
		EventDelegate.Add(btnCreateIntoSubmodel.onClick, OnClickSubmodel);
		EventDelegate.Add(btnReplaceAll.onClick, () =>
		{
			BuildingPalettePanel.Current.ShowReplaceMode();
			EventTrackingHelper.Instance.TrackActivity("BuildingPalette", new Script.ActivityTracking.EntryPoint("BuildingPalette", "StatusBar"));
		});

		EventDelegate.Add (btnMirroredCopy.onClick, () => 
		{
			CopyNPasteManager.Instance.mirroredPaste();
		});

		EventDelegate.Add(_mergeButton.onClick, OnClickMerge);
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
			strBricksInfo += " Parts selected";

			BLBrickPriceInfo pricingInfo = null;
			double price = -1;
			double totalPrice = 0;
			// A total is shown only if every part is a non-submodel catalog item with a positive
			// price; the first failure sets price to -1 and stops the loop. Example: prices 0.5
			// and 1.25 with exRate 2 print "3.5". An empty selection leaves price at -1, so no
			// price appears.
			foreach (LDrawPart selectingPart in SelectionManager.Instance.SelectingList)
			{
				pricingInfo = null;
				int colorId = ColorLibrary.Instance.GetBLColorIdFromLDrawId (selectingPart.ColorCode);
				if(!selectingPart.Model.IsUserLevelSubModel && selectingPart.Model.IsBLItem)
				{
					pricingInfo = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo(selectingPart.Model.ModelName, colorId);
				}
				if(pricingInfo == null)
				{
					price = -1;
					break;
				}
				price = pricingInfo.GetPrice();
				if(price <= 0)
				{
					price = -1;
					break;
				}
				totalPrice += price;
			}
			CurrencyInfo defaultCurrencyInfo = Preferences.Instance.BelleMexConfig.DefaultCurrency;
			if (price >= 0)
			{
				strBricksInfo += "    Price: " + (String.Format ("{0:0.###}", totalPrice * defaultCurrencyInfo.exRate)).ToString () + " " + defaultCurrencyInfo.code;
			}
			
			
			Vector3 extent = SelectionManager.Instance.getBoundsOfSelectingBricks().extents;
			strBricksInfo += string.Format("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (extent.x - 0.1f)/10f, (extent.y - 0.1f)/10f, (extent.z - 0.1f)/10f);

			labelBricksInfo.text = strBricksInfo;
		}

		// Merge is offered only when exactly one selected part is a user-level submodel, which is
		// the part OnClickMerge looks for.
		_mergeButton.gameObject.SetActive(SelectionManager.Instance.SelectingList.Count(p => p.Model.IsUserLevelSubModel) == 1);
	}
	
	private void getInfo()
	{
		// Single or empty selections leave the previous text in place. The step list keeps each
		// distinct ParentStep, so its count is how many steps the selection spans.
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
	
	private void OnClickSubmodel()
	{
		Debug.Log("MAKE a Submodel from selected bricks!!");
		BelleMexWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
	}

	void OnClickMerge()
	{
		var submodel = SelectionManager.Instance.SelectingList.FirstOrDefault(p => p.Model.IsUserLevelSubModel);
		if (submodel == null)
		{
			return;
		}
		
		// The submodel leaves the selection first, so the list passed to the service holds only
		// the parts to move into it. Afterwards the selection is reset to just the submodel.
		SelectionManager.Instance.removeFromSelection(submodel, false);
		_submodelService.MovePartsIntoSubmodelWithDialog(SelectionManager.Instance.SelectingList.ToList(), submodel, UndoType.NewAction);
		SelectionManager.Instance.clearSelection();
		SelectionManager.Instance.addToSelection(submodel, false);
	}

	[Inject]
	public void Init(Script.Services.ISubmodelService submodelService)
	{
		_submodelService = submodelService;
	}
}

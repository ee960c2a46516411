/*
 * Fills a single-selection info panel with the selected part's name, description, price and size,
 * and wires its buttons to search, mirror-copy, parts-out and catalog actions. Awake registers the
 * handlers once. Callers then invoke changeInfo, which runs getInfo to rebuild two cached strings
 * and copies them into the labels. When price data is not yet loaded, getInfo subscribes to the
 * model's price event. That handler only raises a flag, and Update turns the flag into a fresh
 * changeInfo call on the next frame.
 */
using Script.BLObjects;
using UnityEngine;
using System;

public class BrickInfo_AssemblySelectionView : MonoBehaviour {

	private String strBricksInfo = "";
	private String strBrickPartNo = "";

	/// <summary>
	/// Set by the price event handler and cleared in Update, so the label is rebuilt from the
	/// update loop and not inside the event itself.
	/// </summary>
	private bool m_isNeedToUpdate = false;
	
	public UILabel labelPartNo;
	public UILabel labelBrickInfo;
	
	public UIButton btnPartsOutSubmodel;
	public UIButton buttonSearchAlternatives;
	public UIButton buttonSearchCompatibles;
	public UIButton btnMirroredCopy;
	
	#region <---- Parts Out Submodel ----> 

	private void initEventHandler()
	{
		EventDelegate.Add(btnPartsOutSubmodel.onClick, OnClickPartsOutSubmodel);
		if (labelPartNo != null) {
			// The label must carry a UIEventListener component; otherwise GetComponent returns
			// null and the subscription throws.
			labelPartNo.GetComponent<UIEventListener> ().onClick += OnClickPartNum;
		}

		EventDelegate.Add(buttonSearchAlternatives.onClick, () =>
		{
			if ( SearchBox.Current != null )
			{
				SearchBox.Current.SearchAlternatives();
			}
		});
		
		EventDelegate.Add(buttonSearchCompatibles.onClick, () =>
		{
			// Uses the first selected part's model name; needs a non-empty selection.
			if ( SearchBox.Current != null )
			{
				SearchBox.Current.Search("=compatible(\"" + SelectionManager.Instance.SelectingList[0].Model.ModelName + "\")");
			}
		});
		
		EventDelegate.Add(btnMirroredCopy.onClick, () =>
		{
			CopyNPasteManager.Instance.mirroredPaste();
		});
	}

	void OnClickPartNum(GameObject obj)
	{
		if (labelPartNo == null) {
			return;
		}
		// Builds a catalog link from the label text with any ".dat" suffix removed, so "3001.dat"
		// becomes "3001". When the first selected part's own PartName equals that text, a search
		// link is opened instead. Reads index 0, so a selection must exist.
		strBrickPartNo = labelPartNo.text;
		string strPartLink = "https://www.privinex.com/v2/catalog/catalogitem.page?P=" + strBrickPartNo.Replace(".dat", "") + "#T=A";
		if (SelectionManager.Instance.SelectingList [0].PartName == strBrickPartNo) {
			// subpart is selected
			strPartLink = "https://www.privinex.com/v2/search.page?q=" + strBrickPartNo.Replace(".dat", "") + "#T=A";
		}
		Application.OpenURL (strPartLink);
	}
	
	#endregion
	
	
	// Use this for initialization
	void Awake () 
	{
		initEventHandler();
	}
	
	void Start () 
	{
		
	}
	
	public void changeInfo () 
	{
		LDrawPart hpart = SelectionManager.Instance.HeaderBrick;
		if (labelBrickInfo != null) 
		{
			getInfo();
			if (labelPartNo != null) {
				labelPartNo.text = strBrickPartNo;
			}
			if (labelBrickInfo != null)
				labelBrickInfo.text = strBricksInfo;
		}
	}

	private void getInfo()
	{
		// Only a selection of exactly one part is described. Otherwise the strings from the
		// previous call stay unchanged, and changeInfo shows them again.
		if (SelectionManager.Instance.SelectingList.Count != 1)
			return;
		
		LDrawPart headerLDrawPart = SelectionManager.Instance.SelectingList[0];
		
		strBrickPartNo = headerLDrawPart.Model.ModelName;

		strBricksInfo = headerLDrawPart.Model.Description;

		Vector3 extent = SelectionManager.Instance.getBoundsOfSelectingBricks().extents;

		// Non-catalog models get only the size. The format prints x, then z, then y. Each value is
		// the bounds half-extent minus 0.1, divided by 10, so extent.x = 20.1 prints "2".
		if (!headerLDrawPart.Model.IsBLItem) 
		{
			strBricksInfo += string.Format ("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (extent.x - 0.1f) / 10f, (extent.y - 0.1f) / 10f, (extent.z - 0.1f) / 10f);
			return;
		}

		int colorId = ColorLibrary.Instance.GetBLColorIdFromLDrawId (headerLDrawPart.ColorCode);

		BLBrickPriceInfo pricingInfo = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo (headerLDrawPart.Model.ModelName, colorId);

		double price = 0;
		if (pricingInfo != null) 
		{
			price = pricingInfo.GetPrice ();
		}
		
		CurrencyInfo defaultCurrencyInfo = Preferences.Instance.BelleMexConfig.DefaultCurrency;
		if (pricingInfo != null) 
		{
			// A price of zero is still shown; only negative prices are left out.
			if (price >= 0) {
				strBricksInfo += "    Price: " + (String.Format ("{0:0.###}", price)).ToString () + " " + defaultCurrencyInfo.code;
			}
		} 
		else {
			if (BLBrickMetaInfoManager.Instance.GetColorInfo(headerLDrawPart.Model.ModelName, colorId) != null)
			{
				strBricksInfo += "    Price: Updating...";
			}
			EventDelegate.Add (headerLDrawPart.Model.onPriceInfoModified, handleMetaInfoModified);
		}

		strBricksInfo += string.Format ("    Size: {0:#0.#} x {2:#0.#} x {1:#0.#} in Stud", (extent.x - 0.1f) / 10f, (extent.y - 0.1f) / 10f, (extent.z - 0.1f) / 10f);
	}

	private void handleMetaInfoModified() {
		m_isNeedToUpdate = true;
	}
	
	private void OnClickPartsOutSubmodel()
	{
		// Acts on the first selected part and passes the current Shift state through as an
		// argument.
		LDrawPart part = SelectionManager.Instance.SelectingList [0];
		BelleMexWrapper.Instance.partsOutSubmodel(part, true, KeyboardShortCutManager.IsShift, true);
	}
	
	void Update()
	{
		if (m_isNeedToUpdate) 
		{
			// Cleared before changeInfo runs, so a price event raised during the redraw still
			// schedules another one.
			m_isNeedToUpdate = false;
			this.changeInfo();
		}
	}
}

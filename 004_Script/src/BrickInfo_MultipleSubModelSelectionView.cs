/*
 * Lists a mixed selection of loose parts and user-level submodels. It shows a total brick count
 * that expands submodels recursively, the count of loose parts, and one row per submodel with its
 * name and brick count. changeInfo runs getInfo, which fills parallel name and count lists plus a
 * step-to-parts map. It then replaces the old rows with new ones from a Resources prefab, toggles
 * the scroll bar and repositions the flow layout. Children named BricksInfo, BrickCount,
 * CreateIntoSubmodel, Scrollbar and ScrollView/flowLayout must exist.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

public class BrickInfo_MultipleSubModelSelectionView : MonoBehaviour {
	private String strBricksInfo = "";
	private String strBrickCount = "";
	/// <summary>
	/// Parallel to listSubmodelName: entry i is the expanded brick count of the i-th selected
	/// submodel, in selection order.
	/// </summary>
	private List<int> listBrickCntInsubModel = new List<int> ();
	private List<string> listSubmodelName = new List<string> ();
	/// <summary>
	/// Groups the selected items by ParentStep. It is rebuilt by newcountBrick and checked by
	/// OnClickCreateSubmodel.
	/// </summary>
	private Dictionary<LDrawStep,List<LDrawPart>> dictSelectedStep = new Dictionary<LDrawStep,List<LDrawPart>> ();
	
	private UILabel labelBricksInfo;
	private UILabel labelBrickCount;
	private UIButton btnCreateSubmodel;
	private int subModelCnt;
	private GameObject goScrollbar;
	
	private void getComponents()
	{
		labelBricksInfo = transform.Find ("BricksInfo").GetComponent<UILabel> ();
		labelBrickCount = transform.Find ("BrickCount").GetComponent<UILabel> ();
		btnCreateSubmodel = transform.Find ("CreateIntoSubmodel").GetComponent<UIButton> ();
		goScrollbar = transform.Find ("Scrollbar").gameObject;
	}
	
	private void initEventHandler()
	{
		EventDelegate.Add(btnCreateSubmodel.onClick, OnClickCreateSubmodel);
	}
	
	// Use this for initialization
	void Awake () 
	{
		getComponents();
		initEventHandler();
	}
	
	public void changeInfo()
	{
		if ( labelBricksInfo != null )
		{
			getInfo();
			destroyAllModelInfo();
			instantiateModelInfoPrefab();
			labelBricksInfo.text = strBricksInfo + " Bricks Selected";
			labelBrickCount.text = "+ " + strBrickCount + " bricks.";
			transform.Find("ScrollView").Find("flowLayout").GetComponent<UIFlow> ().Reposition ();
		}
	}
	
	private void getInfo()
	{
		// Counts are refreshed only when more than one item is selected. subModelCnt is the number
		// of selected items that are not loose parts, which is also the number of rows built
		// later.
		if (SelectionManager.Instance.SelectingList.Count > 1) {
			BrickCount cntBrick = new BrickCount ();
			subModelCnt = 0;
			cntBrick = newcountBrick (SelectionManager.Instance.SelectingList);
			strBrickCount = (cntBrick.singleBrickCnt).ToString ();
			strBricksInfo = (cntBrick.allCnt).ToString (); 
			subModelCnt = SelectionManager.Instance.SelectingList.Count - cntBrick.singleBrickCnt;
		}
	}
	
	private class BrickCount {
		public int allCnt;
		public int singleBrickCnt;
	}
	
	/// <summary>
	/// Example: two loose parts plus one submodel holding three parts and an inner submodel of two
	/// gives singleBrickCnt 2 and allCnt 7. It also gives one row labelled with 5. The submodel
	/// itself is not counted as a brick.
	/// </summary>
	private BrickCount newcountBrick (List<LDrawPart> listParts) {
		List<LDrawPart> listAllBrick = new List<LDrawPart> ();
		BrickCount cntBrick = new BrickCount ();
		listBrickCntInsubModel = new List<int> ();
		listSubmodelName = new List<string> ();
		dictSelectedStep = new Dictionary<LDrawStep,List<LDrawPart>> ();
		
		foreach (LDrawPart item in listParts) 
		{
			List<LDrawPart> listBrickInSubmodel = new List<LDrawPart> ();
			
			if ( item.Model.IsUserLevelSubModel ) {
				listSubmodelName.Add (item.Model.FileName);
				listBrickInSubmodel = newcountBrickInSubmodel (item);
				listBrickCntInsubModel.Add (listBrickInSubmodel.Count);
			} else {
				listAllBrick.Add (item);
				cntBrick.singleBrickCnt += 1;
			}
			if (listBrickInSubmodel.Count > 0) {
				foreach (LDrawPart items in listBrickInSubmodel) {
					listAllBrick.Add (items);
				}
			}
			createDictSelectedStep (item);
		}
		cntBrick.allCnt = listAllBrick.Count;
		return cntBrick;		
	}
	
	/// <summary>
	/// Steps are deduplicated before the walk, so a step listed twice is counted once. Nested
	/// user-level submodels are expanded recursively, and only their leaf parts are added;
	/// primitives that are not LDrawPart are skipped.
	/// </summary>
	private List<LDrawPart> newcountBrickInSubmodel (LDrawPart part) {
		List<LDrawPart> listAllBrick = new List<LDrawPart> ();
		List<LDrawStep> listSubmodelStep = new List<LDrawStep> ();
		foreach (var step in part.Model.Steps) 
		{
			if ( listSubmodelStep.Contains (step) == false ) {
				listSubmodelStep.Add (step);
			}
		}
		foreach (LDrawStep item in listSubmodelStep) {
			foreach (LDrawPrimitive subitem in item.SubPrimitives) 
			{
				if ( subitem is LDrawPart ) 
				{
					LDrawPart brick = subitem as LDrawPart;
					List<LDrawPart> listBrickInInnerSubmodel = new List<LDrawPart> ();
					if ( brick.Model.IsUserLevelSubModel ) {
						listBrickInInnerSubmodel = newcountBrickInSubmodel (brick);
					}
					else {
						listAllBrick.Add(brick);
					}
					if (listBrickInInnerSubmodel.Count>0) {
						foreach (LDrawPart items in listBrickInInnerSubmodel) {
							listAllBrick.Add (items);
						}
					}
				}
			}
		}
		return listAllBrick;
	}
	
	private void createDictSelectedStep(LDrawPart part)
	{
		List<LDrawPart> listStep;
		if (!dictSelectedStep.ContainsKey (part.ParentStep))
		{
			listStep = new List<LDrawPart>();
			listStep.Add(part);
			dictSelectedStep.Add(part.ParentStep, listStep);
		}
		else
		{
			List<LDrawPart> listPart = new List<LDrawPart>();
			listPart = dictSelectedStep[part.ParentStep];
			listPart.Add(part);
			dictSelectedStep[part.ParentStep] = listPart;
		}
	}
	
	/// <summary>
	/// Removes child 0 once per original child. DestroyImmediate detaches each child at once, so
	/// index 0 moves on to the next one; a deferred Destroy would keep returning the same child.
	/// </summary>
	private void destroyAllModelInfo () {
		if ( transform.Find("ScrollView").Find("flowLayout").childCount > 0 )
		{
			int childCnt = transform.Find("ScrollView").Find("flowLayout").childCount;
			for ( int i = 0; i < childCnt; ++i)
			{
				DestroyImmediate(transform.Find("ScrollView").Find("flowLayout").GetChild(0).gameObject);
			}
		}
	}
	
	private void instantiateModelInfoPrefab(){
		int heightOfItem = 20;
		
		Transform trsScrollView = transform.Find ("ScrollView");
		for (int i = 0; i < subModelCnt; ++i) {
			// Each row is anchored to the sides of the scroll view. Its top and bottom anchor
			// targets are then dropped, so its height stays at heightOfItem while the flow layout
			// stacks the rows.
			GameObject prefab = (GameObject)Instantiate (Resources.Load ("UI Elements/BrickInfo/ModelInfoItem"));
			
			//set parent total list
			prefab.transform.SetParent (trsScrollView.Find("flowLayout"));
			prefab.transform.localScale = new Vector3 (1, 1, 1);
			prefab.transform.localPosition = new Vector3 (0, 0, 0);
			
			//nameAndCount of Submodel
			prefab.transform.Find ("LabelForSubmodelName").GetComponent<UILabel> ().text = listSubmodelName[i] + " (" + (listBrickCntInsubModel[i]).ToString () + ")";
			
			
			//anchor setting
			prefab.transform.GetComponent<UIWidget> ().SetAnchor(transform.Find("ScrollView").gameObject, 0, -8, 0, 8);
			prefab.transform.GetComponent<UIWidget> ().updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;
			prefab.transform.GetComponent<UIWidget> ().bottomAnchor.target = null;
			prefab.transform.GetComponent<UIWidget> ().topAnchor.target = null;
			prefab.transform.GetComponent<UIWidget> ().height = heightOfItem;
		}
		setActiveScrollBar (trsScrollView, subModelCnt, heightOfItem);
		
	}
	
	private void setActiveScrollBar( Transform trsScrollView, int itemCnt, int heightOfItem )
	{
		if ( goScrollbar == null ) return;
		if ( trsScrollView == null ) return;
		// With no rows nothing changes, and the scroll bar keeps its previous state. Example: 5
		// rows of height 20 total 100, which shows the scroll bar in a panel 80 high.
		if ( heightOfItem == 0 || itemCnt == 0 ) return;
		int totalScrollViewheight = heightOfItem * itemCnt;
		float trsHeight = trsScrollView.GetComponent<UIPanel>().height;
		if ( totalScrollViewheight > trsHeight ) {
			goScrollbar.SetActive(true);
		}
		else {
			goScrollbar.SetActive(false);
		}
		
	}
	
	#region <---- Create into Submodel ----> 
	
	private void OnClickCreateSubmodel()
	{
		// dictSelectedStep is filled only after getInfo has seen more than one selected item.
		if ( dictSelectedStep.Count > 0 )
		{
			BelleMexWrapper.Instance.createSubmodel(SelectionManager.Instance.SortedSelectingList);
		}
	}
	#endregion
}

/*
 * Builds a palette of suggested replacement parts for the current selection, and swaps selected
 * parts for a named part while keeping each new part placed where the old one was connected. A
 * selection-change event marks the cached palette dirty. PrepareSuggestedForSelectedParts rebuilds
 * the palette from three inputs: a transform table loaded from .dat files, part-id mappings, and a
 * keyword-search fallback. DoReplace uses the same transform table, then tries, in order, stud,
 * hole, other-connectivity and bounding-box alignment. The constructor subscribes to selection
 * changes and sets the static Instance, and LateDispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using UnityEngine;
using Studio.Connectivity;
using Script.Bucket;
using Script.PriviNex.Analytics;
using Zenject;


public class ReplaceManager : ILateDisposable {
	/// <summary>
	/// Starts true, so the first prepare call fills the palette; OnSelectionChanged sets it again.
	/// </summary>
	bool _isDirty = true;
	private readonly BelleMexWrapper                 _belleMexWrapper;
	private readonly BrickPalette_Factory            _brickPaletteFactory;
	private readonly Bucket_Factory                  _bucketFactory;
	private readonly IStudioAnalyticsService         _studioAnalyticsService;
	private          StudioPathInfoManager           _studioPathInfoManager;
	/// <summary>
	/// Outer key is a lowercased .dat file name, extension included; inner key is a lowercased part
	/// name from that file's rows. It stays null until a prepare call runs with a non-empty
	/// selection.
	/// </summary>
	private          Dictionary<string, Dictionary<string, Matrix4x4>> suggestedPartsMap;
	private          BrickPalette                    _suggestedPalette;
	/// <summary>
	/// Prepares only while the palette is still null; later reads return the existing palette even
	/// when the selection has changed, so callers refresh through PrepareSuggestedForSelectedParts.
	/// </summary>
	public           BrickPalette                    Suggested {
		get {
			if (_suggestedPalette == null) {
				PrepareSuggestedForSelectedParts();
			}
			return _suggestedPalette;
		}
	}

	private void OnSelectionChanged() {
		_isDirty = true;
	}
	
	/// <summary>
	/// Fills the table in both directions. A row "b" in file "a.dat" with matrix M stores
	/// table["a.dat"]["b"] = M and, unless an entry already exists, table["b"]["a.dat"] = M⁻¹.
	/// Forward rows overwrite, so an explicit row beats an inverse derived earlier.
	/// </summary>
	private void LoadSuggestedPartInfo(Dictionary<string, Dictionary<string, Matrix4x4>> table) {
		table.Clear();
		// Plain string concatenation, so the directory value must already end with a separator.
		var replaceInfoFolder = _studioPathInfoManager.StudioReplaceInfoDirectory + "data";
		if(!Directory.Exists(replaceInfoFolder)) {
			return;
		}
		string []replaceInfoFiles = Directory.GetFiles(replaceInfoFolder);
		foreach(var fileName in replaceInfoFiles) {
			// EndsWith here is case-sensitive, so files ending in ".DAT" are skipped.
			if(!fileName.EndsWith(".dat")) {
				continue;
			}
			var partName = Path.GetFileName(fileName).ToLower();
			Dictionary<string, Matrix4x4> callerTable;
			if(!table.TryGetValue(partName, out callerTable)) {
				callerTable = new Dictionary<string, Matrix4x4>();
				table[partName] = callerTable;
			}
			var lines = File.ReadAllLines (fileName);
			// A non-numeric value in columns 1-6 makes float.Parse throw, ending the whole load.
			for (var i = 1; i < lines.Length; i ++) {
				var cols = lines [i].Split ('\t');
				if (cols.Length < 7) continue;
				var partName2 = cols [0].Trim ().ToLower ();
				// Columns 1-3 are Euler angles and 4-6 the translation; row 0 is skipped as a
				// header. Short rows are skipped, and numbers are parsed with the invariant
				// culture.
				var m = Matrix4x4.TRS (new Vector3 (float.Parse(cols [4], CultureInfo.InvariantCulture), float.Parse(cols [5], CultureInfo.InvariantCulture), float.Parse(cols [6], CultureInfo.InvariantCulture)), Quaternion.Euler (float.Parse(cols [1], CultureInfo.InvariantCulture), float.Parse(cols [2], CultureInfo.InvariantCulture), float.Parse(cols [3], CultureInfo.InvariantCulture)), Vector3.one);
				callerTable[partName2] = m;
				
				Dictionary<string, Matrix4x4> calleeTable;
				if(!table.TryGetValue(partName2, out calleeTable)) {
					calleeTable = new Dictionary<string, Matrix4x4>();
					table[partName2] = calleeTable;
				}
				if(!calleeTable.ContainsKey(partName)) {
					calleeTable[partName] = m.inverse;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns false only when the palette is already current; every other path returns true,
	/// including an empty selection and the early exits below, which leave the palette empty.
	/// </summary>
	public bool PrepareSuggestedForSelectedParts() {
		if(_suggestedPalette == null) {
			_suggestedPalette = _brickPaletteFactory.Create(
				_bucketFactory.Create (),
				new BrickPaletteInitializationData {
					ForceToSetLoaded = true,
					ForceToIgnoreDecorationFilter = true
				}
			);
		}
		if(!_isDirty) {
			return false;
		}
		_isDirty = false;
		// Clearing first means each early return leaves an empty palette rather than the previous
		// selection's suggestions.
		_suggestedPalette.Clear (true);
		
		var numberOfSelectedObjects = SelectionManager.Instance.SelectingCount;
		if(numberOfSelectedObjects == 0) {
			return true;
		}
		// In the macOS editor the table is reloaded on every rebuild; on other platforms it loads
		// once per manager.
		if(suggestedPartsMap == null || UnityEngine.Application.platform == RuntimePlatform.OSXEditor) {
			suggestedPartsMap = new Dictionary<string, Dictionary<string, Matrix4x4>>();
			LoadSuggestedPartInfo(suggestedPartsMap);
		}

		bool allTheSamePart = true;
		var partLists = SelectionManager.Instance.SelectingList;
		foreach(var part in partLists) {
			// A user-level submodel or a part without PartInfo anywhere in the selection ends the
			// rebuild with an empty palette.
			if(part.Model.IsUserLevelSubModel) {
				return true;
			}
			if(part.Model.PartInfo == null) {
				return true;
			}
			// Every part is compared with the first one.
			if(partLists.First().PartName != part.PartName) {
				allTheSamePart = false;
			}
		}

		// Three parts sharing one PartName take the single path; a mix of two names takes the
		// multi-type path.
		if(allTheSamePart) {
			var singlePart = partLists.First();
			PrepareSuggestedForASingleBrick(singlePart);
		} else {
			PrepareSuggestedForMultipleBrickTypes(partLists);
		}
		_suggestedPalette.UpdateCache();

		return true;
	}

	void AddItemToSuggested(PartInfo info, int colorCode) {
		if(info == null) {
			return;
		}
		var itemData = new BucketItem {
			qty = 0,
			ColorCode = colorCode,
			ModelName = info.blItemNo,
			ModelFileName = info.ldrawItemNo,
			Description = info.description
		};
		_suggestedPalette.AddItem(itemData, false, true);
	}

	/// <summary>
	/// Collects candidates in four stages: the mapping for the part's base id when its ldraw number
	/// differs; related parts from the .dat table; other variants sharing the base id; and, only
	/// when those give nothing, a keyword search. The result is a list, so the same PartInfo can
	/// appear more than once.
	/// </summary>
	List<PartInfo> GetSuggestedForASingleBrick(PartInfo partInfo) {
		List<PartInfo> resultList = new List<PartInfo>();
		PartInfo mappingToAvoid = PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo(partInfo.baseStudioItemNo);
		if(mappingToAvoid != null && mappingToAvoid.ldrawItemNo != partInfo.ldrawItemNo) {
			resultList.Add(mappingToAvoid);
		}

		Dictionary<string, Matrix4x4> relatedParts;
		if(suggestedPartsMap.TryGetValue(partInfo.ldrawItemNo.ToLower(), out relatedParts)) {
			foreach (var kvp in relatedParts) {
				var result = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(kvp.Key);
				if (result == null) {
					UnityEngine.Debug.LogWarning("Cannot find part info for " + kvp.Key);
				} else {
					resultList.Add(result);
				}
			}
		}

		List<PartInfo> possibleParts;
		if(PartIdInfoManager.Instance.baseIdToPartInfoList.TryGetValue(partInfo.baseStudioItemNo, out possibleParts)) {
			foreach(var partInfo2 in possibleParts) {
				mappingToAvoid = PartIdInfoManager.Instance.GetFirstMappingInfoFromBLItemNo(partInfo2.blItemNo);
				// Here the lookup result is dereferenced without a null check.
				if (mappingToAvoid.ldrawItemNo == partInfo.ldrawItemNo)
					continue;
				resultList.Add(mappingToAvoid);
			}
		}

		// The fallback temporarily runs the master palette's search with an alternative keyword,
		// reads its cached results, then runs the search again with the previous keyword.
		if (resultList.Count == 0) {
			var originalKeyword = PaletteDataBase.Instance.MasterPalette.LastSearchKeyword;
			PaletteDataBase.Instance.MasterPalette.updateCachedSearchResult (BrickPalette.GetAlternativeSearchKeyword(partInfo.description), false);
			foreach (var category in PaletteDataBase.Instance.MasterPalette.CategoriesForXPMode)
				foreach (var bucketItem in category.CachedBucketItemList) {
					mappingToAvoid = PartIdInfoManager.Instance.GetFirstMappingInfoFromLDraw(bucketItem.ModelFileName);
					if (mappingToAvoid == null || mappingToAvoid.ldrawItemNo == partInfo.ldrawItemNo)
						continue;
					resultList.Add(mappingToAvoid);
				}
			PaletteDataBase.Instance.MasterPalette.updateCachedSearchResult (originalKeyword, false);
		}

		return resultList;
	}

	/// <summary>
	/// Errors from adding items are rethrown with the part name and palette in the message, and the
	/// original exception is kept as the inner one.
	/// </summary>
	void PrepareSuggestedForASingleBrick(LDrawPart part) {
		List<PartInfo> infoList = GetSuggestedForASingleBrick (part.Model.PartInfo);
		try {
			foreach (var info in infoList) {
				AddItemToSuggested (info, part.ColorCode);
			}
		} catch(Exception e) {
			throw new Exception (string.Format("Part ={0}, _suggestedPalette={1}", part.PartName, _suggestedPalette), e);
		}
	}

	/// <summary>
	/// Suggests parts that fit every selected type. First, when all distinct PartInfos map to the
	/// same non-null mapping (reference equality), that mapping is added. Next, suggestions are
	/// intersected across the types, starting from the set's first element. Finally, the selected
	/// types themselves are added. Example: A suggests {X, Y} and B suggests {Y, Z}, giving {Y};
	/// adding A and B yields Y, A and B, all in the first part's colour.
	/// </summary>
	void PrepareSuggestedForMultipleBrickTypes(List<LDrawPart> parts) {
		HashSet<PartInfo> infos = new HashSet<PartInfo> ();
		foreach (var part in parts) {
			infos.Add (part.Model.PartInfo);
		}
		PartInfo oneMapping = null;
		foreach (var info in infos) {
			PartInfo mapping = PartIdInfoManager.Instance.GetMappingInfoFromStudioItemNo (info.baseStudioItemNo);
			if (mapping == null) {
				oneMapping = null;
				break;
			}
			if (oneMapping == null) {
				oneMapping = mapping;
			} else if (oneMapping != mapping) {
				oneMapping = null;
				break;
			}
		}
		if (oneMapping != null) {
			AddItemToSuggested (oneMapping, parts.First ().ColorCode);
		}

		HashSet<PartInfo> suggestedPartTypes = new HashSet<PartInfo>();
		PartInfo bigPart = infos.First ();
		List<PartInfo> typesForBigPart = GetSuggestedForASingleBrick (bigPart);
		foreach (var type in typesForBigPart)
			suggestedPartTypes.Add (type);
		foreach(var info in infos) {
			if(info == bigPart)
				continue;
			// Once the intersection is empty, no later type can add to it, so the loop stops.
			if (suggestedPartTypes.Count == 0)
				break;
			List<PartInfo> typesForThisPart = new List<PartInfo> ();
			typesForThisPart = GetSuggestedForASingleBrick (info);
			List<PartInfo> listToRemove = new List<PartInfo> ();
			foreach(var type in suggestedPartTypes) {
				if (!typesForThisPart.Contains (type))
					listToRemove.Add (type);
			}
			foreach (var type in listToRemove)
				suggestedPartTypes.Remove (type);
		}
		foreach (var type in infos)
			suggestedPartTypes.Add (type);
		var firstPart = parts.First ();
		foreach(var info in suggestedPartTypes) {
			AddItemToSuggested (info, firstPart.ColorCode);
		}
	}
	
	/// <summary>
	/// Computes the new part's world matrix. A predefined .dat matrix, if present, becomes the base
	/// offset "restore". Each later stage takes the first connected item on the old part, picks the
	/// closest item on the new part that can connect to the same partner, and returns
	/// fromPart.TransformMatrix * translation * restore. The translation moves that new item onto
	/// the old item's position. The first stage that finds a match wins, and its method is reported
	/// to analytics.
	/// </summary>
	Matrix4x4 GetTransformMatrixForReplace(LDrawPart fromPart, LDrawPart toPart) {
		var fromBrickMatrixRestore = Matrix4x4.identity;
		
		Dictionary<string, Matrix4x4> transformTable;
		Matrix4x4 m;
		if(suggestedPartsMap != null) {
			if(suggestedPartsMap.TryGetValue(fromPart.PartName.ToLower(), out transformTable)) {
				if(transformTable.TryGetValue(toPart.PartName.ToLower(), out m)) {
					UnityEngine.Debug.Log("-User defined transform");
					_studioAnalyticsService.TrackActivity ("Replace", new Script.ActivityTracking.Replace.ReplaceBrickDetail (fromPart.PartName, toPart.PartName, "Pre-Defined"));
					fromBrickMatrixRestore = m;
				}
			}
		}

		MatrixItem bestFromStudItem = null, bestToStudItem = null;
		foreach(var fromStudItem in fromPart.StudMatrixItemList) {
			var directConnectedItems = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivities(fromStudItem);
			if(directConnectedItems != null && directConnectedItems.Count > 0) {
				bestFromStudItem = fromStudItem;
				bestToStudItem = directConnectedItems.First() as MatrixItem;
				break;
			}
		}
		// The new item's position passes through restore and then its ParentConn matrix, and is
		// compared with the old item's position under its own ParentConn matrix. The smallest gap
		// wins.
		float distance = float.MaxValue;
		MatrixItem minStudItem = null;
		if(bestFromStudItem != null) {
			foreach(var toStudItem in toPart.StudMatrixItemList) {
				if(toStudItem.isConnectable(bestToStudItem)) {
					var currentPosition = (fromBrickMatrixRestore * toStudItem.ParentConn.TransformMatrix).MultiplyPoint3x4(toStudItem.LocalPosition);
					var originalPosition = bestFromStudItem.ParentConn.TransformMatrix.MultiplyPoint3x4(bestFromStudItem.LocalPosition);
					var newdistance = (currentPosition - originalPosition).magnitude;
					if(newdistance < distance) {
						minStudItem = toStudItem;
						distance = newdistance;
					}
				}
			}
		}
		if(minStudItem != null) {
			UnityEngine.Debug.Log(string.Format("found stud, minDistance={0}", distance));
			_studioAnalyticsService.TrackActivity ("Replace", new Script.ActivityTracking.Replace.ReplaceBrickDetail (fromPart.PartName, toPart.PartName, "Stud connection"));
			return fromPart.TransformMatrix
				* Matrix4x4.TRS(bestFromStudItem.ParentConn.TransformMatrix.MultiplyPoint3x4(bestFromStudItem.LocalPosition) - (fromBrickMatrixRestore*minStudItem.ParentConn.TransformMatrix).MultiplyPoint3x4(minStudItem.LocalPosition), Quaternion.identity, Vector3.one)
					* fromBrickMatrixRestore;
		}
		// This reuses the stud-stage variables, so when no old hole has a connection they keep the
		// stud-stage values.
		foreach(var fromHoleItem in fromPart.HoleMatrixItemList) {
			var directConnectedItems = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivities(fromHoleItem);
			if(directConnectedItems != null && directConnectedItems.Count > 0) {
				bestFromStudItem = fromHoleItem;
				bestToStudItem = directConnectedItems.First() as MatrixItem;
				break;
			}
		}
		distance = float.MaxValue;
		minStudItem = null;
		if(bestFromStudItem != null) {
			foreach(var toHoleItem in toPart.HoleMatrixItemList) {
				if(toHoleItem.isConnectable(bestToStudItem)) {
					var currentPosition = (fromBrickMatrixRestore * toHoleItem.ParentConn.TransformMatrix).MultiplyPoint3x4(toHoleItem.LocalPosition);
					var originalPosition = bestFromStudItem.ParentConn.TransformMatrix.MultiplyPoint3x4(bestFromStudItem.LocalPosition);
					var newdistance = (currentPosition - originalPosition).magnitude;
					if(newdistance < distance) {
						minStudItem = toHoleItem;
						distance = newdistance;
					}
				}
			}
		}
		if(minStudItem != null) {
			UnityEngine.Debug.Log(string.Format("found bottom hole, minDistance={0}", distance));
			_studioAnalyticsService.TrackActivity ("Replace", new Script.ActivityTracking.Replace.ReplaceBrickDetail (fromPart.PartName, toPart.PartName, "BottomConnection"));
			return fromPart.TransformMatrix
				* Matrix4x4.TRS(bestFromStudItem.ParentConn.TransformMatrix.MultiplyPoint3x4(bestFromStudItem.LocalPosition) - (fromBrickMatrixRestore*minStudItem.ParentConn.TransformMatrix).MultiplyPoint3x4(minStudItem.LocalPosition), Quaternion.identity, Vector3.one)
					* fromBrickMatrixRestore;
		}
		IConnectivity from_conn = null;
		IConnectivity to_conn = null;
		foreach (var conn in fromPart.ConnectivityList) {
			var  directConnectedItems = GlobalConnectivityManager.Instance.getDirectlyConnectedConnectivities (conn);
			if(directConnectedItems != null && directConnectedItems.Count > 0) {
				from_conn = conn;
				to_conn = directConnectedItems.First();
				break;
			}
		}
		distance = float.MaxValue;
		IConnectivity min_conn = null;
		if (from_conn != null) {
			foreach(var conn in toPart.ConnectivityList) {
				// Only connectivities with Length 0 are candidates, and distances use
				// LocalPosition directly, without ParentConn matrices.
				if (conn.Length == 0 && conn.isConnectable (to_conn)) {
					var newdistance = (fromBrickMatrixRestore.MultiplyPoint3x4 (conn.LocalPosition) - from_conn.LocalPosition).magnitude;
					if(newdistance < distance) {
						min_conn = conn;
						distance = newdistance;
					}
				}
			}
		}
		if (min_conn != null) {
			UnityEngine.Debug.Log(string.Format("found conn={0}, minDistance={1}", min_conn, distance));
			_studioAnalyticsService.TrackActivity ("Replace", new Script.ActivityTracking.Replace.ReplaceBrickDetail (fromPart.PartName, toPart.PartName, "Misc. connection"));
			return fromPart.TransformMatrix
			     * Matrix4x4.TRS(from_conn.LocalPosition - fromBrickMatrixRestore.MultiplyPoint3x4(min_conn.LocalPosition), Quaternion.identity, Vector3.one)
			       * fromBrickMatrixRestore;
		}
		// Last resort: shift along y by the old bounds' top minus the new bounds' top under
		// restore. For example, 24 - 8 moves the new part by 16.
		_studioAnalyticsService.TrackActivity ("Replace", new Script.ActivityTracking.Replace.ReplaceBrickDetail (fromPart.PartName, toPart.PartName, "Bottom Bounding Box"));
		return fromPart.TransformMatrix
			 * fromBrickMatrixRestore
			 * Matrix4x4.TRS(new Vector3(0, (fromPart.Model.Bounds.max.y - toPart.Model.getBounds(fromBrickMatrixRestore).max.y), 0), Quaternion.identity, Vector3.one);
	}
		
	/// <summary>
	/// Iterates over a copy of the selection because the loop adds each new part to it. All swaps
	/// go into one undo action, registered after the loop, so a single undo reverts the whole
	/// replacement.
	/// </summary>
	public void DoReplace(string partname) {
		List<LDrawPart> selectedPart = new List<LDrawPart>(SelectionManager.Instance.SelectingList);
		_studioAnalyticsService.TrackActivity ("Replace", new Script.ActivityTracking.Replace.ReplaceBricks (partname, selectedPart.Count));
		var oneTimeUndoAction = new PriviNex.PartUtils.OneToOnePartSwapUndo ();
		foreach(var fromPart in selectedPart) {
			// The step index is refreshed first when invalid, so fromPart.Index is usable for the
			// insert below.
			if (!fromPart.ParentStep.IsValidPrimitiveIndex)
				fromPart.ParentStep.UpdateStepIndex ();
			LDrawPart newpart = new LDrawPart (partname);
			newpart.TransformMatrix = GetTransformMatrixForReplace (fromPart, newpart);
			newpart.ColorCode = fromPart.ColorCode;
			oneTimeUndoAction.AddSwapedPart(fromPart, newpart);
			// Inserting before removing keeps fromPart.Index pointing at the old part's slot in
			// its step.
			_belleMexWrapper.insertBrick (fromPart.ParentStep, newpart, fromPart.Index, false, true);
			_belleMexWrapper.removeBrick (fromPart, false);
			SelectionManager.Instance.addToSelection (newpart, false);
			_isDirty = false;
		}
		UndoRedoManager.Instance.addAction (oneTimeUndoAction);
	}

	public ReplaceManager (
		Bucket_Factory bucketFactory,
		BelleMexWrapper belleMexWrapper,
		IStudioAnalyticsService studioAnalyticsService,
		BrickPalette_Factory brickPaletteFactory,
		StudioPathInfoManager studioPathInfoManager
	)
	{
		_bucketFactory = bucketFactory;
		_belleMexWrapper = belleMexWrapper;
		_brickPaletteFactory = brickPaletteFactory;
		_studioAnalyticsService = studioAnalyticsService;
		_studioPathInfoManager = studioPathInfoManager;

		// Must be paired with the removal in LateDispose; otherwise the selection event keeps
		// calling this instance.
		EventDelegate.Add (SelectionManager.Instance.onChanged, OnSelectionChanged);
		Instance = this; 
	}

	/// <summary>
	/// Holds the most recently constructed manager; LateDispose does not clear it.
	/// </summary>
	public static ReplaceManager Instance { get; private set; }

	public void LateDispose()
	{
		EventDelegate.Remove (SelectionManager.Instance.onChanged, OnSelectionChanged);
	}
}

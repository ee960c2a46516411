/*
 * Creates and tears down the editor's action palettes: rotation tools for bricks, a rotation tool
 * for other selectables, a move tool and two palette kinds, each built through a Zenject factory.
 * The service keeps one field per single palette and a list of rotation tools, and each palette's
 * OnDestroyed handler clears its own entry, so calling Destroy is enough to mark it inactive.
 * Selection changes drive teardown and rebuild through the selection manager's onChanged event.
 * Rotation points come from scanning the selected parts' connectivities for links to unselected
 * parts and then pruning redundant ones; a selection with no links at all gets a virtual ball at
 * the selection centre instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.UI_Script.MoveTool;
using Script.UI_Script.RotationTool;
using Studio.Connectivity;
using UnityEngine;
using Zenject;
using static Script.UI_Script.RotationTool.IRotationTool;

namespace Script.UI_Script.ActionPalette
{
    public class ActionPaletteService : IActionPaletteService
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed service.
        /// </summary>
        public static ActionPaletteService Instance { get; private set; }

        /// <summary>
        /// Accurate only because every palette field is nulled, and every rotation tool removed
        /// from the list, by the OnDestroyed handlers attached when each one is created.
        /// </summary>
        public bool IsAnyActionPalettesActive => _actionPaletteForReferenceImage != null
                                                 || _rotationTools.Count > 0 || _moveTool != null
                                                 || _actionPaletteForAssemblyAndFlexibleElement != null
                                                 || _rotationToolSelectable != null;

        public bool IsRotationToolActive => _rotationTools.Count > 0;

        public bool IsMoveToolActive => _moveTool != null;

        /// <summary>
        /// Filled by ShowRotationTool; each tool removes itself through its OnDestroyed handler.
        /// </summary>
        private readonly List<IRotationTool> _rotationTools = new List<IRotationTool>();
        private IRotationTool.Factory _rotationToolFactory;
        private IRotationToolSelectable.Factory _rotationToolSelectableFactory;
        private IMoveTool.Factory _moveToolFactory;
        private IActionPaletteForReferenceImage.Factory _actionPaletteForReferenceImageFactory;
        private IActionPaletteForAssemblyAndFlexibleElement.Factory _actionPaletteForAssemblyAndFlexibleElementFactory;
        private SelectionManager _selectionManager;
        private Preferences _preferences;
        private GlobalConnectivityManager _globalConnectivityManager;

        private IActionPaletteForReferenceImage _actionPaletteForReferenceImage;
        private IActionPaletteForAssemblyAndFlexibleElement _actionPaletteForAssemblyAndFlexibleElement;
        private IMoveTool _moveTool;
        private IRotationToolSelectable _rotationToolSelectable;

        public ActionPaletteService(IRotationTool.Factory rotationToolFactory, 
            IRotationToolSelectable.Factory rotationToolSelectableFactory, 
            IMoveTool.Factory moveToolFactory, 
            IActionPaletteForReferenceImage.Factory actionPaletteForReferenceFactory, 
            IActionPaletteForAssemblyAndFlexibleElement.Factory actionPaletteForAssemblyAndFlexibleElementFactory, 
            SelectionManager selectionManager, Preferences preferences, 
            GlobalConnectivityManager globalConnectivityManager)
        {
            _rotationToolFactory = rotationToolFactory;
            _rotationToolSelectableFactory = rotationToolSelectableFactory;
            _moveToolFactory = moveToolFactory;
            _actionPaletteForReferenceImageFactory = actionPaletteForReferenceFactory;
            _actionPaletteForAssemblyAndFlexibleElementFactory = actionPaletteForAssemblyAndFlexibleElementFactory;
            _selectionManager = selectionManager;
            _preferences = preferences;
            _globalConnectivityManager = globalConnectivityManager;
            // Subscribes HandleSelectionChanged so that every selection change can rebuild or
            // clear the palettes.
            EventDelegate.Add(_selectionManager.onChanged, HandleSelectionChanged);
            Instance = this;
        }

        /// <summary>
        /// Rebuilds the rotation tools for the new brick selection when some are showing. With
        /// neither bricks nor other selectables selected, everything is torn down. With only
        /// non-brick selectables left, the palettes stay as they are.
        /// </summary>
        private void HandleSelectionChanged()
        {
            if (_selectionManager.SelectingCount > 0)
            {
                if (IsRotationToolActive == true)
                {
                    // Must run before ActivateRotationTool, which returns early while any rotation
                    // tool is still in the list.
                    DestroyAllRotationTools();

                    // Connect Tool일 때는 Rotation Tool 되살리지 않기
                    if(_preferences.BelleMexConfig.ToolMode == ToolModeT.ConnectTool) 
                        return;     

                    ActivateRotationTool();
                }
            }
            else
            {
                if (_selectionManager.SelectingListSelectables.Count == 0)
                    DestroyAllActionPalettes();
            }
        }

        /// <summary>
        /// Records, under the selected-side conn, the rotatable connectivities directly linked to
        /// it whose parent part is not selected. Nothing is added when there are none, so every
        /// entry in the map has at least one unselected partner.
        /// </summary>
        private void CollectRotatableConnectivityDirectlyConnectedWithNonSelectedBricks(IConnectivity conn, 
            Dictionary<IConnectivity, ICollection<IConnectivity>> rotatableDirectlyConnectedConnectivityListMap)
        {
            var directlyConnectedConnectivities = _globalConnectivityManager.getDirectlyConnectedConnectivitiesWithRotatible(conn);

            if (directlyConnectedConnectivities == null || directlyConnectedConnectivities.Count == 0)
                return;

            var connectivityList = directlyConnectedConnectivities.Where(c => !_selectionManager
                                        .isAlreadySelecting(c.ParentTransformable as LDrawPart))
                                        .ToList();
            
            if (connectivityList.Count == 0)
                return;

            rotatableDirectlyConnectedConnectivityListMap.Add(conn, connectivityList);
        }

        /// <summary>
        /// Uses the plain direct-connection query rather than the rotatable one, so any kind of
        /// link to an unselected part counts.
        /// </summary>
        private bool HasConnectivityConnectedWithNonSelectedBricks(IConnectivity conn)
        {
            var directlyConnectedConnectivities = _globalConnectivityManager.getDirectlyConnectedConnectivities(conn);

            if (directlyConnectedConnectivities == null || directlyConnectedConnectivities.Count == 0)
                return false;
            
            return directlyConnectedConnectivities.Any(c => 
                !_selectionManager.isAlreadySelecting(c.ParentTransformable as LDrawPart));
        }

        /// <summary>
        /// Checks the general, stud and hole lists of every selected part and stops at the first
        /// link to an unselected part.
        /// </summary>
        private bool HasConnectivityConnectedWithNonSelectedBricks()
        {
            foreach (var selectingPart in _selectionManager.SelectingList)
            {
                foreach (var connectivity in selectingPart.ConnectivityList)
                {
                    if (HasConnectivityConnectedWithNonSelectedBricks(connectivity))
                        return true;
                }

                foreach (var connectivity in selectingPart.StudMatrixItemList)
                {
                    if (HasConnectivityConnectedWithNonSelectedBricks(connectivity))
                        return true;
                }

                foreach (var connectivity in selectingPart.HoleMatrixItemList)
                {
                    if (HasConnectivityConnectedWithNonSelectedBricks(connectivity))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a map from selected-side connectivities to their unselected partners, then prunes
        /// it in three passes and returns the surviving keys. isForHinge stays true unless the
        /// isolated-selection fallback is taken.
        /// </summary>
        private ICollection<IConnectivity> GetRotatableConnectivity(out bool isForHinge)
        {
            isForHinge = true;

            var rotatableDirectlyConnectedConnectivityListMap = new Dictionary<IConnectivity, ICollection<IConnectivity>>();

            foreach (var selectingPart in _selectionManager.SelectingList)
            {
                foreach (var connectivity in selectingPart.ConnectivityList)
                {
                    var connectivityType = connectivity.ConnectivityType;
                    // From the general list, only hinge, ball-socket and custom rotatable types
                    // are collected, while every stud and hole matrix item is offered to the
                    // collector.
                    if (connectivityType == ConnectivityType.Hinge ||
                        connectivityType == ConnectivityType.BallSocket ||
                        connectivityType == ConnectivityType.Connectivity_Custom_Rotatable)
                    {
                        CollectRotatableConnectivityDirectlyConnectedWithNonSelectedBricks(connectivity, rotatableDirectlyConnectedConnectivityListMap);
                    }
                }

                foreach (var connectivity in selectingPart.StudMatrixItemList)
                {
                    CollectRotatableConnectivityDirectlyConnectedWithNonSelectedBricks(connectivity, rotatableDirectlyConnectedConnectivityListMap);
                }

                foreach (var connectivity in selectingPart.HoleMatrixItemList)
                {
                    CollectRotatableConnectivityDirectlyConnectedWithNonSelectedBricks(connectivity, rotatableDirectlyConnectedConnectivityListMap);
                }
            }

            // The virtual fallback applies only when the selection touches no unselected part at
            // all. If it has links but none of them are rotatable, the code falls through with an
            // empty map and returns no keys, which makes AreSelectedBricksRotatable return false.
            if (rotatableDirectlyConnectedConnectivityListMap.Count == 0)
            {
                if (HasConnectivityConnectedWithNonSelectedBricks() == false)
                {
                    var virtualCList = CreateVirtualConnListForIsolateBricksRotation();
                    isForHinge = false;
                    return virtualCList;
                }
            }

            #region Pick the best connecivities.
            
            // First pass, per unselected part: remember the first selected-side conn linked to it
            // and every conn linked to it. When a later conn links to the same part and
            // IsRotatableConnectedConnection is false for it and the first, the part is marked as
            // multi-linked and all of its conns are discarded. Any conn reaching an already marked
            // part is discarded too. Example: hinges A and B both hold part P and that check fails
            // for A and B, so both A and B are dropped.
            Dictionary<LDrawPart,IConnectivity> partConnectivityDictionary = new Dictionary<LDrawPart,IConnectivity>();
            Dictionary<LDrawPart, HashSet<IConnectivity>> partRelatedConnectivitiesDictionary = new Dictionary<LDrawPart, HashSet<IConnectivity>>();
			List<IConnectivity> inferiorConnectivityList = new List<IConnectivity>();
            HashSet<LDrawPart> multiConnectivitiesPartSet = new HashSet<LDrawPart>();
            
            foreach (var pair in rotatableDirectlyConnectedConnectivityListMap)
            {
                var (key, valueList) = pair;
                var currentConn = key;
                foreach (var connectivity in valueList)
                {
                    var part = connectivity.ParentTransformable as LDrawPart;
                    if (multiConnectivitiesPartSet.Contains(part))
                    {
                        inferiorConnectivityList.Add(currentConn);
                        continue;
                    }

                    if (!partRelatedConnectivitiesDictionary.TryGetValue(part, out var innerConnSet))
                    {
                        innerConnSet = new HashSet<IConnectivity>();
                        partRelatedConnectivitiesDictionary.Add(part, innerConnSet);
                    }
                    
                    innerConnSet.Add(currentConn);

                    if (!partConnectivityDictionary.TryGetValue(part, out var conn))
                    {
                        partConnectivityDictionary.Add(part, currentConn);
                        continue;
                    }

                    if (!GlobalConnectivityManager.IsRotatableConnectedConnection(conn, currentConn))
                    {
                        multiConnectivitiesPartSet.Add(part);

                        inferiorConnectivityList.AddRange(innerConnSet);
                        innerConnSet.Clear();
                    }
                }
            }

            // Dictionary.Remove ignores keys that are absent or listed twice, so duplicates in the
            // inferior list are harmless.
            foreach (var inferiorConnectivity in inferiorConnectivityList)
            {
                rotatableDirectlyConnectedConnectivityListMap.Remove(inferiorConnectivity);
            }
            // Cleared so the next pass can reuse the list.
            inferiorConnectivityList.Clear();
            
            
            // Second pass: drops a key when the part set returned by getConnectedPartsForRotation
            // for it already contains the parent part of one of its own unselected partners.
            foreach (var pair in rotatableDirectlyConnectedConnectivityListMap)
            {
                var (currentConn, valueList) = pair;
                var results = _globalConnectivityManager.getConnectedPartsForRotation(currentConn, null, null);
                if (results == null || results.Count == 0)
                    continue;
                
                foreach (var conn in valueList)
                {
                    if (results.Contains(conn.ParentTransformable as LDrawPart))
                    {
                        inferiorConnectivityList.Add(currentConn);
                        break;
                    }
                }
            }
            foreach (var inferiorConnectivity in inferiorConnectivityList)
            {
                rotatableDirectlyConnectedConnectivityListMap.Remove(inferiorConnectivity);
            }
            inferiorConnectivityList.Clear();
            
            // Third pass: for each key not yet dropped, drops every later key in the list that
            // IsRotatableConnectedConnection pairs with it, so only the first of such a group
            // survives. Example: keys [A, B, C] with A paired to C drops C and keeps A and B.
            var restKeyList = new List<IConnectivity>(rotatableDirectlyConnectedConnectivityListMap.Keys);
            for (int i = 0; i < restKeyList.Count - 1; i++)
            {
                if (!inferiorConnectivityList.Contains(restKeyList[i]))
                {
                    for ( int j = i + 1; j < restKeyList.Count; j++ )
                    {
                        if (GlobalConnectivityManager.IsRotatableConnectedConnection(restKeyList[i], restKeyList[j])
                            && !inferiorConnectivityList.Contains(restKeyList[j]) )
                        {
                            inferiorConnectivityList.Add(restKeyList[j]);
                        }
                    }
                }
            }
            foreach (var inferiorConnectivity in inferiorConnectivityList)
            {
                rotatableDirectlyConnectedConnectivityListMap.Remove(inferiorConnectivity);
            }
            inferiorConnectivityList.Clear();
            
            #endregion

            // Returns the key collection of the local map rather than a copy.
            return rotatableDirectlyConnectedConnectivityListMap.Keys;
        }

        /// <summary>
        /// Makes a Ball owned by the part whose matrix maps the given position through the inverse
        /// of the part's TransformMatrix, with identity rotation and unit scale. The ball therefore
        /// sits back at that position once the part's matrix is applied.
        /// </summary>
        private Connectivity GenerateVirtualConnectivityForSingleBrickRotation(LDrawPart parentPart, Vector3 connectivityPos)
        {
            var newConnectivity = new Ball
            {
                ParentTransformable = parentPart,
            };

            var mtx = parentPart.TransformMatrix;
            
            mtx = mtx.inverse;
            newConnectivity.TransformMatrix = Matrix4x4.TRS(mtx.MultiplyPoint3x4(connectivityPos), Quaternion.identity, Vector3.one);
            
            return newConnectivity;
        }

        /// <summary>
        /// Check if the selected brick is rotatable in its local coordinate space.
        /// </summary>
        /// <returns>Whether if the brick is rotatable</returns>
        public bool AreSelectedBricksRotatable(out ICollection<IConnectivity> connectionPoints, out bool isForHinge)
        {
            // While a flexible brick is active, rotation uses one virtual ball at the mass
            // position reported for the selected sub-brick. Without a sub-brick the list stays
            // empty, so the method returns false.
            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
            {
                isForHinge = false;
                connectionPoints = new List<IConnectivity>();

                if (_selectionManager.SelectingSubBrick != null)
                {
                    var conn = GenerateVirtualConnectivityForSingleBrickRotation(_selectionManager.SelectingSubBrick
                        , FlexibleBrickManager.Instance.getMegaRopeMass(_selectionManager.SelectingSubBrick, Vector3.zero).pos);

                    connectionPoints.Add(conn);                    
                }
            }
            else
            {
                connectionPoints = GetRotatableConnectivity(out isForHinge);
            }

            // The result is false exactly when no rotation points were found.
            if (connectionPoints.Count == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Create an action palette for rotation.
        /// </summary>
        public void ShowRotationTool(bool returnToSelectAxis = true, ICollection<IConnectivity> rotationPoints = null, bool isForHinge = false)
        {
            // Always enables the palette camera, destroys the reference-image and assembly
            // palettes, and clears the rotation panel's children. When returnToSelectAxis is false
            // it stops there, so the call only tears down.
            ViewportsManager.Instance.CurrentViewport.CameraForActionPaletteTrs.gameObject.SetActive(true);

            if (_actionPaletteForReferenceImage != null)
            {
                _actionPaletteForReferenceImage.Destroy();
            }

            if (_actionPaletteForAssemblyAndFlexibleElement != null)
            {
                _actionPaletteForAssemblyAndFlexibleElement.Destroy();
            }

            if (ViewportsManager.Instance.CurrentViewport.RotationToolPanelTrs.childCount > 0)
            {
                NGUITools.DestroyChildren(ViewportsManager.Instance.CurrentViewport.RotationToolPanelTrs);
            }
            
            if (returnToSelectAxis == false)
            {
                return;
            }
            
            // With no bricks selected, the remaining rotation tools are destroyed instead of being
            // rebuilt.
            if (_selectionManager.SelectingCount == 0)
            {
                DestroyAllRotationTools();
                return;
            }

            // i counts the non-null points, and rotationToolInstance ends as the last tool
            // created. Only the first tool shows the flex pose while in its none state.
            IRotationTool rotationToolInstance = null;
            var i = 0;
            ICollection<IConnectivity> rotationTargetConnectivities;
            if (rotationPoints == null)
            {
                // When no points are passed in, the computed isForHinge replaces the argument's
                // value.
                rotationTargetConnectivities = GetRotatableConnectivity(out isForHinge);
            }
            else
            {
                rotationTargetConnectivities = rotationPoints;
            }

            foreach (var connectivity in rotationTargetConnectivities)
            {
                if(connectivity == null)
                    continue;
                i++;
                
                rotationToolInstance = _rotationToolFactory.Create();
                rotationToolInstance.TargetConn = connectivity;
                connectivity.updateConnectivityOrientationInfo();
                rotationToolInstance.IsForHingeTool = isForHinge;
                rotationToolInstance.ShowPoseOfFlexToolOnNoneState = i == 1;

                // Ball sockets get Z and X rotation axes here; other types get no axes added in
                // this method.
                if (connectivity.ConnectivityType == ConnectivityType.BallSocket)
                {
                    rotationToolInstance.AddRotationAxis(RotationArrowAxisT.Z);
                    rotationToolInstance.AddRotationAxis(RotationArrowAxisT.X);
                    
                    rotationToolInstance.UpdateTargetPositionNRotation();
                }

                // Keeps _rotationTools, and with it IsRotationToolActive, in step with tools that
                // were destroyed elsewhere.
                rotationToolInstance.OnDestroyed += rotationToolInstance1 =>
                {
                    _rotationTools.Remove(rotationToolInstance1);
                };
                // Opening one tool's controller destroys every other tool. It iterates over a copy
                // because each Destroy removes that tool from _rotationTools through the handler
                // above.
                rotationToolInstance.OnShowController += rotationToolInstance1 =>
                {
                    foreach (var rotationTool in new List<IRotationTool>(_rotationTools))
                    {
                        if (rotationTool != rotationToolInstance1)
                        {
                            rotationTool.Destroy();
                        }
                    }
                };
                
                _rotationTools.Add(rotationToolInstance);
            }

            // A single rotation point opens its controller at once. With several, none is opened,
            // and opening one later destroys the rest.
            if (i == 1)
            {
                rotationToolInstance.ShowController();
            }
        }
        
        /// <summary>
        /// Create an action palette for rotation.
        /// </summary>
        public void ShowRotationToolSelectable(ISelectable targetObject)
        {
            // Builds a Z and X rotation tool for a non-brick selectable; the field is cleared
            // again when the tool is destroyed.
            var tool = _rotationToolSelectableFactory.Create();
            tool.TargetObject = targetObject;
            tool.AddRotationAxis(IRotationToolSelectable.RotationArrowAxisT.Z);
            tool.AddRotationAxis(IRotationToolSelectable.RotationArrowAxisT.X);
                    
            tool.UpdateTargetPositionNRotation();
            _rotationToolSelectable = tool;
            _rotationToolSelectable.OnDestroyed += () =>
            {
                _rotationToolSelectable = null;
            };
        }

        /// <summary>
        /// + 키 처럼 키 조합으로 회전 툴을 활성화할 때 호출합니다.
        /// </summary>
        public void ActivateRotationTool()
        {
            // Does nothing while rotation tools exist; otherwise it clears every palette before
            // choosing which tool to build.
            if (IsRotationToolActive)
            {
                return;
            }
            
            DestroyAllActionPalettes();

            if (_selectionManager.SelectingCount > 0 || _selectionManager.SelectingSubBrick != null)
            {
                // Drops non-brick selectables so that only bricks take part in the brick rotation.
                _selectionManager.ClearSelectionOnlySelectables();

                if (AreSelectedBricksRotatable(out var connPoints, out var isForHinge))
                {
                    ShowRotationTool(rotationPoints: connPoints, isForHinge: isForHinge);
                }
                else
                {
                    // Fallback when no rotation points were found, using a virtual ball at the
                    // selection centre with isForHinge left false. The list is empty when no
                    // bricks are selected, and ShowRotationTool then only tears down.
                    var cList = CreateVirtualConnListForIsolateBricksRotation();
                    ShowRotationTool(rotationPoints: cList);
                }
                    
            }
            else if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                // Only the first non-brick selectable gets a rotation tool.
                ShowRotationToolSelectable(_selectionManager.SelectingListSelectables[0]);
            }
        }

        /// <summary>
        /// Returns one virtual ball owned by the header brick, or by the first selected brick when
        /// there is no header, and placed at the centre of the selection. It returns an empty list
        /// when no bricks are selected.
        /// </summary>
        private List<IConnectivity> CreateVirtualConnListForIsolateBricksRotation()
        {
            var cList = new List<IConnectivity>();

            if (_selectionManager.SelectingCount == 0)
            {
                return cList;
            }

            LDrawPart selectedPart = _selectionManager.HeaderBrick;
            if (selectedPart == null)
                selectedPart = _selectionManager.SelectingList[0];

          
            var virtualCenterPos = _selectionManager.CenterOfSelectingList;
                
            cList.Add(GenerateVirtualConnectivityForSingleBrickRotation(
                selectedPart, virtualCenterPos));
            
            return cList;
            
        }

        /// <summary>
        /// + 키 처럼 키 조합으로 이동 툴을 활성화할 때 호출합니다.
        /// </summary>
        public void ActivateMoveTool()
        {
            // Only one move tool exists at a time, and none is created while a flexible brick is
            // active.
            if (_moveTool != null)
            {
                return;
            }

            if(FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
                return;

            // Palettes are cleared before the selection check, so an empty selection still ends
            // with no palettes.
            DestroyAllActionPalettes();

            if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
            {
                return;
            }

            _moveTool = _moveToolFactory.Create();
            
            _moveTool.OnDestroyed += () =>
            {
                _moveTool = null;
            };
        }

        /// <summary>
        /// Create an action palette for:
        /// 1) if 1 Assembly cap is selected
        /// </summary>
        public void ActivateActionPaletteForAssemblyAndFlexibleElement()
        {
            // Palettes are cleared for any non-empty selection, but this palette is created only
            // when exactly one brick is selected and its model is an assembly or a flexible brick.
            if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
            {
                return;
            }

            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
                return;

            DestroyAllActionPalettes();

            if (_selectionManager.SelectingCount == 1)
            {
                var selectingBrick = _selectionManager.SelectingList[0];
                if (selectingBrick.Model.IsAssembly || selectingBrick.Model.IsFlexibleBrick)
                {
                    _actionPaletteForAssemblyAndFlexibleElement = _actionPaletteForAssemblyAndFlexibleElementFactory.Create();

                    _actionPaletteForAssemblyAndFlexibleElement.OnDestroyed += () =>
                    {
                        _actionPaletteForAssemblyAndFlexibleElement = null;
                    };
                }
            }
        }

        /// <summary>
        /// Create an action palette for:
        /// 1) Reference images are selected
        /// 2) Speech bubble texts are selected
        /// </summary>
        public void ActivateActionPaletteForReferenceImage()
        {
            // Does nothing while a flexible brick is active; otherwise any non-empty selection
            // replaces all palettes with this one.
            if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
            {
                return;
            }

            if(FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
                return;
            
            DestroyAllActionPalettes();

            _actionPaletteForReferenceImage = _actionPaletteForReferenceImageFactory.Create();

            _actionPaletteForReferenceImage.OnDestroyed += () =>
            {
                _actionPaletteForReferenceImage = null;
            };
        }

        /// <summary>
        /// Destroy all action palettes.
        /// </summary>
        public void DestroyAllActionPalettes()
        {
            // Each Destroy nulls its own field through the OnDestroyed handler set at creation,
            // which leaves IsAnyActionPalettesActive false afterwards.
            if (_actionPaletteForReferenceImage != null)
            {
                _actionPaletteForReferenceImage.Destroy();
            }

            DestroyAllRotationTools();

            if (_moveTool != null)
            {
                _moveTool.Destroy();
            }
            
            if (_rotationToolSelectable != null)
            {
                _rotationToolSelectable?.Destroy();
            }
            
            if (_actionPaletteForAssemblyAndFlexibleElement != null)
            {
                _actionPaletteForAssemblyAndFlexibleElement?.Destroy();
            }
        }

        private void DestroyAllRotationTools()
        {
            // Iterates over a copy because each Destroy removes that tool from _rotationTools.
            foreach (var rotationToolInstance in new List<IRotationTool>(_rotationTools))
            {
                rotationToolInstance.Destroy();
            }
        }
    }
}

/*
 * Analyses how stable the visible build in the current GameWorld is and colours its parts to show
 * the result. Index 0 runs a center-of-mass pass, which places a tinted plane over each connected
 * section, and then a clutch-power pass, which sorts connecting points into buckets by floored
 * strength and sets a colour code on each part. Any other index runs a detached-section pass that
 * separates the largest connected section from the rest. The passes share the part-to-element map,
 * the spawned planes and the cancellation source. IsSimulationOn fires onChanged on every set.
 * TerminateSimulation undoes a pass, and SimulateStability calls it before starting a new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script;
using Script.Supports;
using Studio.Connectivity;
using Studio.Common;
using UnityEngine;

/// <summary>
/// Reached only through the lazily created Instance. Results are exposed through the Num* counters
/// and through the ColorCodeForStabilityTest of each drawable element.
/// </summary>
public class StabilitySimulator
{
    /// <summary>
    /// Created on first access through Instance; the constructor subscribes to the model-open
    /// events only if BelleMex.Instance already exists at that moment.
    /// </summary>
    private static StabilitySimulator _instance;

    /// <summary>
    /// If BelleMex.Instance is null at first access, no handlers are attached, and planes from an
    /// earlier pass survive model loads until TerminateSimulation runs. Unlike TerminateSimulation,
    /// these handlers leave element states and the token source as they are.
    /// </summary>
    private StabilitySimulator()
    {
        if (BelleMex.Instance != null)
        {
            BelleMex.Instance.onCompleteOpenModel += () =>
            {
                IsSimulationOn = false;
                foreach (var gameObject in gameObjectListForCenterOfMassTest)
                {
                    GameObject.Destroy(gameObject);
                }

                gameObjectListForCenterOfMassTest.Clear();
            };

            BelleMex.Instance.onPrepareOpenLDrawFile += () =>
            {
                IsSimulationOn = false;
                foreach (var gameObject in gameObjectListForCenterOfMassTest)
                {
                    GameObject.Destroy(gameObject);
                }

                gameObjectListForCenterOfMassTest.Clear();
            };
        }
    }

    public static StabilitySimulator Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new StabilitySimulator();
            }

            return _instance;
        }
    }

    public delegate void VoidDelegate();

    /// <summary>
    /// The center-of-mass step raises the progress value to 1. The clutch pass then adds two per
    /// power level over its four levels.
    /// </summary>
    private const int k_progressTotalOfStabilityTest = 10;
    /// <summary>
    /// The detached-section pass is synchronous, so it reports once with value 0 and never
    /// advances.
    /// </summary>
    private const int k_progressTotalOfDetachedSectionCheck = 1;

    /// <summary>
    /// Set at the end of the clutch pass as cautions plus warnings, counted per drawable element
    /// rather than per connecting point.
    /// </summary>
    public int NumOfClutchPowerIssues { get; set; }
    public int NumOfClutchPowerWarnings { get; set; }
    public int NumOfClutchPowerCautions { get; set; }
    /// <summary>
    /// Number of sections whose weighted centre lies outside the footprint of their top layer.
    /// </summary>
    public int NumOfStablityIssues { get; set; }
    /// <summary>
    /// Sections other than the largest. With no visible parts resultList is empty, so this becomes
    /// -1.
    /// </summary>
    public int NumOfDetachedSections { get; set; }
    
    /// <summary>
    /// Planes spawned by SimulateCenterOfMass. They are destroyed by TerminateSimulation and by the
    /// model-open handlers.
    /// </summary>
    private List<GameObject> gameObjectListForCenterOfMassTest = new List<GameObject>();
    /// <summary>
    /// Stays -1 until the first run. Together with IsSimulationOn it lets SimulateStability skip a
    /// request for the test that is already shown.
    /// </summary>
    public int LastTestIndex = -1;
    /// <summary>
    /// Rebuilt by each pass. Parts inside user-level submodels enter as new LDrawPart copies made
    /// by extractSubPartsList, mapped to the elements of their sub-parts. TerminateSimulation
    /// restores exactly the elements listed here.
    /// </summary>
    private Dictionary<LDrawPart, DrawableElement> partToDEDic = new();
    private bool m_IsSimulationOn = false;
    /// <summary>
    /// Replaced on every SimulateStability call. Only the clutch pass polls it, and only right
    /// after it yields a frame.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    /// <summary>
    /// The setter raises onChanged even when the value does not change. The passes rely on this to
    /// push fresh counts to listeners.
    /// </summary>
    public bool IsSimulationOn
    {
        get => m_IsSimulationOn;
        set
        {
            m_IsSimulationOn = value;
            onChanged?.Invoke();
        }
    }

    public static VoidDelegate onChanged;
    public static VoidDelegate onStarted;

    /// <summary>
    /// Does nothing unless a pass is on. Cancelling first makes a clutch pass that is waiting on a
    /// frame return at its next check instead of recolouring elements that are reset here.
    /// </summary>
    public void TerminateSimulation()
    {
        if (!IsSimulationOn)
        {
            return;
        }

        _cancellationTokenSource?.Cancel();

        // Puts back every element touched by the last pass, including those reached through
        // submodel copies.
        foreach (var pair in partToDEDic)
        {
            pair.Value.State = DrawableElement.DrawableElementStateT.ExitCollision;
            pair.Value.UpdateEnableState(DrawableElement.DrawableElementStateT.Enable);
        }

        foreach (var gameObject in gameObjectListForCenterOfMassTest)
        {
            // DestroyImmediate removes the planes in this same call, so a pass started right
            // afterwards does not run while the old planes are still present.
            GameObject.DestroyImmediate(gameObject);
        }

        gameObjectListForCenterOfMassTest.Clear();
        IsSimulationOn = false;
        // Runs once after all elements are reset, so the global refresh sees the final states.
        DrawableElement.UpdateCollisionStateGlobal();
    }

    /// <summary>
    /// Index 0 runs the center-of-mass test and then the clutch-power test; any other value runs
    /// the detached-section check. Only the clutch step yields frames and reacts to
    /// TerminateSimulation.
    /// </summary>
    public async UniTask SimulateStability(
        Int32 index = 0,
        IProgress<BasicProgressData> progress = null)
    {
        // Force make this method function as an async method. It is necessary for using UniTask magic to execute this async in background.
        await UniTask.NextFrame();
        // IsSimulationOn is set before the passes run, so a repeated call with the same index
        // returns here even while that pass is still computing.
        if (IsSimulationOn && LastTestIndex == index)
        {
            return;
        }

        // Clears the previous pass and its planes before anything new is created.
        TerminateSimulation();
        // A new token source is made after the previous pass is terminated, so a later
        // TerminateSimulation cancels only the pass started most recently.
        _cancellationTokenSource = new CancellationTokenSource();

        LastTestIndex = index;
        // Raised before the work starts, so listeners fire onChanged and onStarted while the
        // counters still hold the previous results.
        IsSimulationOn = true;
        onStarted?.Invoke();
        BasicProgressData progressData = new BasicProgressData(0, 0, "");

        // Both steps share progressData, so the clutch step continues counting from the 1 left by
        // the center-of-mass step.
        if (index == 0)
        {
            progressData.Total = k_progressTotalOfStabilityTest;
            progressData.ProgressValue = 0;
            progressData.Text = "Calculating center of mass...";
            progress?.Report(progressData);
            // SimulateCenterOfMass contains no await, so it completes within this frame and cannot
            // be cancelled.
            await SimulateCenterOfMass();
            progressData.ProgressValue++;
            progressData.Text = "Calculating clutch powers...";
            progress?.Report(progressData);
            await SimulateClutchPowers(progress, progressData);
        } else
        {
            progressData.Total = k_progressTotalOfDetachedSectionCheck;
            progressData.ProgressValue = 0;
            progressData.Text = "Calculating detached sections...";
            progress?.Report(progressData);
            SimulateDetachedSections();
        }
    }

    /// <summary>
    /// Splits the visible parts into sections joined by any connection. Every section gets colour
    /// code 5, then the largest is recoloured to 47. Example: sections of 10, 3 and 3 parts give
    /// the 10-part one code 47, the others 5, and NumOfDetachedSections = 2.
    /// </summary>
    private void SimulateDetachedSections()
    {
        partToDEDic.Clear();

        foreach (var pair in GameWorld.Current.LDrawPartToDrawableElementDic)
        {
            // Hidden top-level parts are skipped, together with anything inside them.
            if (pair.Key.IsHided)
            {
                continue;
            }

            // User-level submodels are flattened so that their inner parts enter the connectivity
            // analysis one by one.
            if (!pair.Key.Model.IsUserLevelSubModel)
            {
                partToDEDic.Add(pair.Key, pair.Value);
            }
            else
            {
                extractSubPartsList(pair.Key.TransformMatrix, pair.Key, pair.Value, partToDEDic);
            }
        }

        // extractSubPartsList does not test IsHided, so this second filter covers the entries it
        // added.
        var targetPartsList = new List<LDrawPart>(partToDEDic.Keys);
        targetPartsList.RemoveAll(obj =>
        {
            return obj.IsHided;
        });
        var connectivityTool = ConnectivityTool.Instance;
        // The connectivity data must be rebuilt for this part list before getConnectedParts is
        // queried.
        connectivityTool.RebuildAll(targetPartsList);

        var resultList = new List<ICollection<LDrawPart>>();
        var partList = new List<LDrawPart>(targetPartsList);
        // Each iteration seeds from the first remaining part and removes its whole connected set.
        // Every part therefore lands in exactly one section, and the loop runs once per section.
        while (partList.Count != 0)
        {
            var part = partList[0];
            partList.RemoveAt(0);

            var connectedParts = connectivityTool.getConnectedParts(part);
            resultList.Add(connectedParts);

            partList.RemoveAll(obj => connectedParts.Contains(obj));
        }

        // Report to user. 
        ICollection<LDrawPart> mainPart = null;
        foreach (var parts in resultList)
        {
            foreach (var part in parts)
            {
                // The indexer requires every part returned by getConnectedParts to be a key of
                // partToDEDic. A part that is not a key throws KeyNotFoundException.
                partToDEDic[part].ColorCodeForStabilityTest = 5;
            }

            // The strict comparison keeps the first of several equally large sections as the main
            // one.
            if (mainPart == null || parts.Count > mainPart.Count)
            {
                mainPart = parts;
            }
        }

        if (mainPart != null)
        {
            foreach (var mainPartItem in mainPart)
            {
                partToDEDic[mainPartItem].ColorCodeForStabilityTest = 47;
            }
        }

        // This loop iterates partToDEDic, not targetPartsList. Entries filtered out above as
        // hidden are therefore also switched to the test state, and they keep whatever colour code
        // they already had.
        foreach (var pair in partToDEDic)
        {
            pair.Value.State = DrawableElement.DrawableElementStateT.StabilityTest;
            pair.Value.updateStateForStabilityTest();
        }

        NumOfDetachedSections = resultList.Count - 1;
        // Setting this again raises onChanged now that NumOfDetachedSections holds the new value.
        IsSimulationOn = true;
    }

    /// <summary>
    /// Recursively flattens a submodel into resultList. Each plain part is stored as a copy whose
    /// transform is the composed parent chain, and it is mapped to the element found in
    /// parentDE.subPartToDEMap. Example: a submodel placed with T1 that holds a nested submodel at
    /// T2 with a part at T3 yields a copy whose transform is round(round(T1·T2)·T3). Dictionary.Add
    /// throws if the same key is added twice.
    /// </summary>
    public static void extractSubPartsList(
        Matrix4x4 combinedTransform,
        LDrawPart parentPart,
        DrawableElement parentDE,
        Dictionary<LDrawPart, DrawableElement> resultList)
    {
        var subPartToDEMap = parentDE.subPartToDEMap;
        for (var stepIndex = 0; stepIndex < parentPart.Model.Steps.Count; stepIndex++)
        {
            LDrawStep ldStep = parentPart.Model.Steps[stepIndex];
            for (Int32 j = 0; j < ldStep.SubPrimitives.Count; ++j)
            {
                // Sub-primitives that are not LDrawPart contribute nothing.
                if (ldStep.SubPrimitives[j] is LDrawPart)
                {
                    LDrawPart part = ldStep.SubPrimitives[j] as LDrawPart;

                    if (!part.Model.IsUserLevelSubModel)
                    {
                        // The stored copy carries the world transform, while the part inside the
                        // submodel keeps its local one.
                        LDrawPart partCopy = new LDrawPart(part);
                        partCopy.TransformMatrix = Matrix4x4Utility.MultiplyMatrixWithRound(combinedTransform, part.TransformMatrix);
                        resultList.Add(partCopy, subPartToDEMap[part]);
                    }
                    else
                    {
                        // The child's element comes from the parent element's map, so nested
                        // element lookups follow the same hierarchy as the models.
                        extractSubPartsList(
                            Matrix4x4Utility.MultiplyMatrixWithRound(combinedTransform, part.TransformMatrix),
                            part,
                            subPartToDEMap[part],
                            resultList);
                    }
                }
            }
        }
    }

    #region Clutch Powers

    /// <summary>
    /// For each clutch-power level from 4 down to 1, the parts are grouped into chunks using
    /// getConnectedPartsWithClutchPower. Each chunk not seen at an earlier level is tested against
    /// every neighbouring group of parts. The parts at each group's connecting points go into a
    /// bucket keyed by the floored strength. Finally every part is set to 47, and buckets 3, 2, 1
    /// and 0 override that with 351, 5, 4 and 320. Strengths of 4 and above leave 47.
    /// </summary>
    private async UniTask SimulateClutchPowers(
        IProgress<BasicProgressData> progress = null, 
        BasicProgressData progressData = null)
    {
        if (progressData == null)
        {
            progressData = new BasicProgressData(0, 0, "");
        }

        var sw = Stopwatch.StartNew();
        // Used with sw to yield at most about every 50 ms, so a large model does not freeze the
        // frame.
        var lastReportTime = sw.ElapsedMilliseconds;

        #region Collects all the parts in the project and builds a list and a hash map from LDrawPart to DrawableElement

        partToDEDic.Clear();

        foreach (var pair in GameWorld.Current.LDrawPartToDrawableElementDic)
        {
            if (pair.Key.IsHided)
            {
                continue;
            }

            if (!pair.Key.Model.IsUserLevelSubModel)
            {
                partToDEDic.Add(pair.Key, pair.Value);
            }
            else
            {
                extractSubPartsList(pair.Key.TransformMatrix, pair.Key, pair.Value, partToDEDic);
            }
        }

        var targetPartsList = new List<LDrawPart>(partToDEDic.Keys);
        targetPartsList.RemoveAll(obj =>
        {
            return obj.IsHided;
        });

        #endregion

        // Gets connectivity tool and evaluates it.
        var connectivityTool = ConnectivityTool.Instance;
        connectivityTool.RebuildAll(targetPartsList);

        // Holds connecting point lists by connection strength.
        Dictionary<int, List<LDrawPart>> weakConnectingPointListDic = new Dictionary<int, List<LDrawPart>>();

        // Holds connecting points group.
        Dictionary<LDrawPart, Group> partToConnectingPartsGroupDic = new Dictionary<LDrawPart, Group>();

        // Holds tested chunks.
        var alreadyTestedGroup = new List<Group>();

        // Each level repartitions the parts from scratch. Stronger levels come first, so a chunk
        // that is unchanged at a weaker level is skipped as already tested.
        for (var powerIndex = 4; powerIndex > 0; powerIndex--)
        {
            progressData.ProgressValue++;
            var testChunkList = new List<Group>();

            #region Groups connected parts into chunks

            // A fresh copy is needed because the partition loop empties the list.
            var partList = new List<LDrawPart>(targetPartsList);
            while (partList.Count != 0)
            {
                // Gets connecting group and creates a chunk for them.
                var part = partList[0];
                partList.RemoveAt(0);

                var connectedParts = connectivityTool.getConnectedPartsWithClutchPower(part, powerIndex);
                var testGroup = new Group();
                foreach (var connectedPart in connectedParts)
                {
                    testGroup.PartsSet.Add(connectedPart);
                }

                partList.RemoveAll(obj => connectedParts.Contains(obj));
                testChunkList.Add(testGroup);

                // Evaluates connected group as a connecting group.
                Group connectingGroup;

                // Only the seed part is looked up, but all members are registered. Dictionary.Add
                // would throw if a part were already mapped, so this depends on the sets from
                // getConnectedParts being disjoint.
                if (!partToConnectingPartsGroupDic.TryGetValue(part, out connectingGroup))
                {
                    connectedParts = connectivityTool.getConnectedParts(part);
                    connectingGroup = new Group();
                    foreach (var item in connectedParts)
                    {
                        connectingGroup.PartsSet.Add(item);
                        partToConnectingPartsGroupDic.Add(item, connectingGroup);
                    }
                }

                // The whole connected section's mass is the denominator GetConnectionStrength uses
                // for the rest of the build.
                testGroup.MassOfAllConnectingParts = connectingGroup.Mass;

                if (sw.ElapsedMilliseconds - lastReportTime > 50)
                {
                    progress?.Report(progressData);
                    await UniTask.NextFrame();
                    lastReportTime = sw.ElapsedMilliseconds;
                    // Returning here skips the colouring and counting, because TerminateSimulation
                    // has already restored the elements.
                    if (_cancellationTokenSource?.IsCancellationRequested ?? false)
                    {
                        // Means we should terminate this process.
                        return;
                    }
                }
            }

            #endregion

            #region Evaluates each chunks' clutch power

            progressData.ProgressValue++;
            foreach (var testGroup in testChunkList)
            {
                var testFlag = false;
                // SetEquals matching against every earlier chunk stops a chunk that survives from
                // a stronger level from adding its connecting points to the buckets again.
                foreach (var group in alreadyTestedGroup)
                {
                    if (group.PartsSet.SetEquals(testGroup.PartsSet))
                    {
                        testFlag = true;
                        break;
                    }
                }

                if (testFlag)
                {
                    continue;
                }
                
                alreadyTestedGroup.Add(testGroup);

                var connectingGroupCollection = getConnectingGroupForAChunk(connectivityTool, testGroup);

                foreach (var connectingGroup in connectingGroupCollection)
                {
                    // Example: a section of mass 100 and a connecting group of mass 30 give a
                    // ratio of 0.3, which is below 0.4. The strength is then measured against the
                    // 30 of the small group rather than the remaining 70.
                    var massRatio = connectingGroup.Mass / testGroup.MassOfAllConnectingParts;
                    var connectionStrength = testGroup.GetConnectionStrength(connectingGroup);

                    if (massRatio < 0.4f)
                    {
                        connectionStrength = connectingGroup.ConnectiongStrengthOpposite;
                    }

                    // partList is reused as the bucket list. The partition loop has already
                    // emptied it, and the next level allocates a new one.
                    if (!weakConnectingPointListDic.TryGetValue(Mathf.FloorToInt(connectionStrength), out partList))
                    {
                        partList = new List<LDrawPart>();
                        weakConnectingPointListDic[Mathf.FloorToInt(connectionStrength)] = partList;
                    }

                    // Records the part that owns the Key side of each connecting point, so whole
                    // groups are not coloured, only their contact parts.
                    foreach (var pair in connectingGroup.connectingPointsList)
                    {
                        partList.Add(pair.Key.ParentTransformable as LDrawPart);
                    }

                    if (sw.ElapsedMilliseconds - lastReportTime > 50)
                    {
                        progress?.Report(progressData);
                        await UniTask.NextFrame();
                        lastReportTime = sw.ElapsedMilliseconds;
                        if (_cancellationTokenSource?.IsCancellationRequested ?? false)
                        {
                            // Means we should terminate this process.
                            return;
                        }
                    }
                }
            }

            #endregion
        }

        // Baseline colour for every part. Parts that are in no bucket, or only in buckets of 4 or
        // more, keep it.
        foreach (var pair in partToDEDic)
        {
            pair.Value.ColorCodeForStabilityTest = 47;
        }

        // Buckets are applied in the dictionary's enumeration order, so a part in several buckets
        // ends with the colour of the last one visited.
        foreach (var pair in weakConnectingPointListDic)
        {
            if (pair.Key == 3 && pair.Value.Count != 0)
            {
                foreach (var part in pair.Value)
                {
                    partToDEDic[part].ColorCodeForStabilityTest = 351;
                }
            }

            if (pair.Key == 2 && pair.Value.Count != 0)
            {
                foreach (var part in pair.Value)
                {
                    partToDEDic[part].ColorCodeForStabilityTest = 5;
                }
            }

            if (pair.Key == 1 && pair.Value.Count != 0)
            {
                foreach (var part in pair.Value)
                {
                    partToDEDic[part].ColorCodeForStabilityTest = 4;
                }
            }

            if (pair.Key == 0 && pair.Value.Count != 0)
            {
                foreach (var part in pair.Value)
                {
                    partToDEDic[part].ColorCodeForStabilityTest = 320;
                }
            }
        }

        int cautionCount = 0, warningCount = 0;
        // Each element is counted once, whatever number of buckets or connecting points it appears
        // in.
        foreach (var pair in partToDEDic)
        {
            pair.Value.State = DrawableElement.DrawableElementStateT.StabilityTest;
            pair.Value.updateStateForStabilityTest();

            if (pair.Value.ColorCodeForStabilityTest == 4 || pair.Value.ColorCodeForStabilityTest == 320)
            {
                warningCount++;
            }
            else if (pair.Value.ColorCodeForStabilityTest == 351 || pair.Value.ColorCodeForStabilityTest == 5)
            {
                cautionCount++;
            }
        }

        NumOfClutchPowerIssues = cautionCount + warningCount;
        NumOfClutchPowerWarnings = warningCount;
        NumOfClutchPowerCautions = cautionCount;
        IsSimulationOn = true;
        sw.Stop();
    }

    #endregion

    #region Stability Test

    /// <summary>
    /// A set of parts with a lazily summed mass. It serves both as a chunk, which carries
    /// MassOfAllConnectingParts, and as a neighbouring group, which carries the two strengths
    /// written by GetConnectionStrength.
    /// </summary>
    private class Group
    {
        public HashSet<LDrawPart> PartsSet;
        public List<Group> connectingGroupList;
        public List<KeyValuePair<IConnectivity, IConnectivity>> connectingPointsList;

        public float MassOfAllConnectingParts;
        public float ConnectiongStrength;
        public float ConnectiongStrengthOpposite;

        /// <summary>
        /// Nothing sets this back to true when PartsSet changes. Mass and CenterOfMass must
        /// therefore not be read before the set is complete, or a stale sum stays cached.
        /// </summary>
        public bool IsDirty = true;

        public Group()
        {
            PartsSet = new HashSet<LDrawPart>();
            connectingGroupList = new List<Group>();
            connectingPointsList = new List<KeyValuePair<IConnectivity, IConnectivity>>();
        }

        private Vector3 m_CenterOfMass;

        public Vector3 CenterOfMass
        {
            get
            {
                if (IsDirty)
                {
                    UpdateMass();
                }

                return m_CenterOfMass;
            }
        }

        private float m_Mass;

        public float Mass
        {
            get
            {
                if (IsDirty)
                {
                    UpdateMass();
                }

                return m_Mass;
            }
        }

        /// <summary>
        /// Mass is the sum of GetWeight over the parts. m_CenterOfMass is the plain sum of part
        /// centres, neither weighted nor divided by the count.
        /// </summary>
        private void UpdateMass()
        {
            IsDirty = false;
            m_Mass = 0;
            m_CenterOfMass = Vector3.zero;

            foreach (var ldPart in PartsSet)
            {
                m_Mass += GetWeight(ldPart);
                m_CenterOfMass += ldPart.getCenter();
            }
        }

        /// <summary>
        /// Sums a per-connection score, subtracts 0.38 with a floor of 0, and divides by the mass
        /// on each side, scaled by 12. Example: two ordinary pin connections score 2, giving 1.62.
        /// With a section mass of 10 and a group mass of 2, the result is 1.62/8·12 = 2.43, which
        /// goes to bucket 2, and the opposite strength is 1.62/2·12 = 9.72. If the two masses are
        /// equal, the float division yields infinity, or NaN when the sum is 0.
        /// </summary>
        public float GetConnectionStrength(Group connectingGroup)
        {
            // On an empty list both strength fields keep their earlier values, which are 0 for a
            // new Group.
            if (connectingGroup.connectingPointsList.Count == 0)
            {
                return 0;
            }

            float connectionStrength = 0;
            foreach (var pair in connectingGroup.connectingPointsList)
            {
                switch (pair.Key.ConnectivityType)
                {
                    #region Pin and Hole (excluding axle hole)

                    // The score is read from the hole side: for a Pin key the hole is the Value. A
                    // 2x2 hole scores 3 and an altitude of 30 scores 0.5. SubType 1 then
                    // multiplies by 1.2, turning 0.5 into 0.6, while SubType 2 replaces the score
                    // with 3.
                    case ConnectivityType.Hole:
                    case ConnectivityType.Pin:
                    {
                        // Deals with 2x2 liftarm/c9 hole.

                        float subStrength = 1;

                        MatrixItem testItem;
                        if (pair.Key.ConnectivityType == ConnectivityType.Pin)
                        {
                            testItem = pair.Value as MatrixItem;
                        }
                        else
                        {
                            testItem = pair.Key as MatrixItem;
                        }
                        var testHole = testItem.ParentConn as Hole;

                        if (testHole.Height == 2 && testHole.Width == 2)
                        {
                            // Checks if this is a 2x2 hole.
                            subStrength = 3;
                        }
                        else if (testItem.Altitude == 30)
                        {
                            // Checks if this is a z-axis hole.
                            subStrength = 0.5f;
                        }

                        if (testItem.SubType == 1)
                        {
                            // Checks if this is a s2f hole.
                            subStrength *= 1.2f;
                        }
                        else if (testItem.SubType == 2)
                        {
                            subStrength = 3;
                        }

                        connectionStrength += subStrength;
                        break;
                        #endregion
                    }

                    #region Axle Connector
                    case ConnectivityType.AxleConnector:
                    {
                        connectionStrength += 1;
                        break;
                    }
                    
                    #endregion

                    #region Axle connectivities

                    case ConnectivityType.Axle:
                    {
                        // The Key is cast to Axle, so this branch expects the Key of an Axle pair
                        // to be the axle itself.
                        var axle = pair.Key as Axle;

                        // For entire axle connectivities.
                        switch (axle.AxleType)
                        {
                            case AxleType.Axle1:
                            case AxleType.Axle11:
                            case AxleType.Axle21:
                            {
                                connectionStrength += 3;
                                break;
                            }

                            // For axle hole and bar holder.
                            case AxleType.Bar2:
                            // The score drops steeply as the direction tilts toward vertical. At
                            // 90° to up it is 400. At 45°, (1 - 0.707)^4·400 ≈ 2.94. Pointing
                            // straight up it falls to the floor of 0.1.
                            case AxleType.Bar3:
                            case AxleType.Bar4:
                            {
                                // We need recalculate the strength according to the axle hole direction.
                                connectionStrength += Mathf.Max(
                                    0.1f,
                                    400f * Mathf.Pow(
                                        (1 - Mathf.Abs(Vector3.Dot(pair.Key.DirectionVector, Vector3.up))), 4));
                                break;
                            }

                            // For axle pin.
                            case AxleType.Axle1AndHoleW:
                            case AxleType.Axle2AndHoleW:
                            {
                                connectionStrength += 1.5f;
                                break;
                            }

                            default:
                            {
                                connectionStrength += 0.5f;
                                break;
                            }
                        }

                        break;
                    }

                    #endregion

                    case ConnectivityType.Ball:
                    {
                        connectionStrength += 1.5f;
                        break;
                    }

                    default:
                        connectionStrength += 0.5f;
                        break;
                }
            }

            // Example: a single connection scoring 0.5 leaves 0.12, and a total below 0.38 leaves
            // 0.
            connectionStrength = Mathf.Max(0, connectionStrength - 0.38f);

            connectingGroup.ConnectiongStrength =
                connectionStrength / (MassOfAllConnectingParts - connectingGroup.Mass) *
                12f;

            connectingGroup.ConnectiongStrengthOpposite =
                connectionStrength / connectingGroup.Mass * 12f;

            connectingGroup.IsDirty = false;

            return connectingGroup.ConnectiongStrength;
        }
    }

    /// <summary>
    /// Uses the catalogue weight when the part is a BL item and its metadata has a weight string.
    /// float.Parse then throws on text that is not a number. Otherwise the weight is estimated from
    /// the model bounds: a size of (20, 24, 20) gives 1376 · 0.01186 ≈ 16.32.
    /// </summary>
    public static float GetWeight(LDrawPart part)
    {
        var metaInfo = BLBrickMetaInfoManager.Instance.GetMetaInfo(part.Model.ModelName);

        if (part.Model.IsBLItem && metaInfo != null && metaInfo.Weight != null)
        {
            return float.Parse(BLBrickMetaInfoManager.Instance.GetMetaInfo(part.Model.ModelName).Weight, CultureInfo.InvariantCulture);
        }

        return part.Model.Bounds.size.sqrMagnitude * 0.01186f;
    }

    /// <summary>
    /// Splits the visible top-level parts into connected sections and computes each section's
    /// mass-weighted centre. It places a plane over the footprint of the section's top layer,
    /// tinted red and counted when the centre lies outside that footprint, and green otherwise.
    /// Submodels are treated here as single parts.
    /// </summary>
    private async UniTask SimulateCenterOfMass()
    {
        var targetPartsList = new List<LDrawPart>(GameWorld.Current.LDrawPartToDrawableElementDic.Keys);
        targetPartsList.RemoveAll(obj =>
        {
            return obj.IsHided;
        });

        // Sorts by the corner's y from largest to smallest, breaking ties by x and then z
        // ascending. Each section's seed is therefore the highest part that remains.
        targetPartsList.Sort((x, y) =>
        {
            int result = 0;

            result = -Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y);

            if (result != 0)
            {
                return result;
            }

            result = Vertex.FastCompare(x.getRightBottomFarCorner().x, y.getRightBottomFarCorner().x);

            if (result != 0)
            {
                return result;
            }

            return Vertex.FastCompare(x.getRightBottomFarCorner().z, y.getRightBottomFarCorner().z);
        });
        
        var connectivityTool = ConnectivityTool.Instance;
        connectivityTool.RebuildAll(targetPartsList);

        var connectedPartsMassPairList =
            new List<KeyValuePair<ICollection<LDrawPart>, Vector3>>();
        while (targetPartsList.Count != 0)
        {
            var ldPart = targetPartsList[0];
            targetPartsList.RemoveAt(0);
            var connectedParts = connectivityTool.getConnectedParts(ldPart);
            targetPartsList.RemoveAll(obj => connectedParts.Contains(obj));

            float totalMass = 0;
            var sectionCenter = Vector3.zero;

            float tempWeight = 0;
            foreach (var part in connectedParts)
            {
                tempWeight = GetWeight(part);
                sectionCenter += part.getCenter() * tempWeight;
                totalMass += tempWeight;
            }

            // Sections are kept in seed order. If every weight in a section is 0, this divides 0
            // by 0 and the centre becomes NaN.
            connectedPartsMassPairList.Add(
                new KeyValuePair<ICollection<LDrawPart>, Vector3>(connectedParts, sectionCenter / totalMass));
        }

        var index = 0;
        // Parts whose corner lies within one medium-plate height of the top still count as part of
        // the top layer.
        var coyoteTime = Extenstions.UnitValueY(GridType.Medium_Plate);

        foreach (var pair in connectedPartsMassPairList)
        {
            if (pair.Key.Count != 0)
            {
                var tempPartList = new List<LDrawPart>(pair.Key);
                tempPartList.Sort((x, y) =>
                {
                    return -Vertex.FastCompare(x.getRightBottomFarCorner().y, y.getRightBottomFarCorner().y);
                });

                Bounds testSectionBounds = new Bounds();
                var rightBottomFarHeight = tempPartList[0].getRightBottomFarCorner().y;
                // A new Bounds sits at the origin with zero size. Moving its center to the first
                // vertex before encapsulating keeps the origin out of the box.
                var boundsVertices = tempPartList[0].getBoundsVertices();

                // Encapsulates the highest part.
                testSectionBounds.center = boundsVertices[0];
                for (int boundsIndex = 0; boundsIndex < boundsVertices.Length; boundsIndex++)
                {
                    testSectionBounds.Encapsulate(boundsVertices[boundsIndex]);
                }
                
                // Encapsulates any other parts that are higher than coyote time.
                for (var partDEIndex = 1; partDEIndex < tempPartList.Count; partDEIndex++)
                {
                    // Because the list is sorted with the highest first, the first part more than
                    // coyoteTime below the top ends the scan. A part exactly coyoteTime below is
                    // still included.
                    if (tempPartList[partDEIndex].getRightBottomFarCorner().y < rightBottomFarHeight - coyoteTime)
                    {
                        break;
                    }

                    boundsVertices = tempPartList[partDEIndex].getBoundsVertices();

                    for (int boundsIndex = 0; boundsIndex < boundsVertices.Length; boundsIndex++)
                    {
                        testSectionBounds.Encapsulate(boundsVertices[boundsIndex]);
                    }
                }

                // Expects a CenterOfMassPlane prefab under Resources that has a MeshRenderer.
                var testSectionGO = GameObject.Instantiate(Resources.Load("CenterOfMassPlane") as GameObject);

                // The plane sits on the top face of the footprint box, centred in x and z.
                testSectionGO.transform.position = new Vector3(
                    testSectionBounds.center.x,
                    testSectionBounds.max.y,
                    testSectionBounds.center.z);
                testSectionGO.transform.localScale = new Vector3(
                    (testSectionBounds.size / 6f).x,
                    -(testSectionBounds.size / 6f).y,
                    (testSectionBounds.size / 6f).z);

                gameObjectListForCenterOfMassTest.Add(testSectionGO);

                float offsetRatioOfCenterToBounds = 0;
                // The ratio is the centre's offset from the box centre as a fraction of the
                // half-width, taking the larger of x and z. Example: a box 40 wide with the centre
                // 30 off gives 30·2/40 = 1.5. That plane turns red with alpha max((1.5-1)·2, 0.3)
                // = 1. A ratio of 0.25 stays green with alpha 0.75.
                offsetRatioOfCenterToBounds = Mathf.Max(Mathf.Abs(pair.Value.x - testSectionBounds.center.x) * 2 / testSectionBounds.size.x, offsetRatioOfCenterToBounds);
                offsetRatioOfCenterToBounds = Mathf.Max(Mathf.Abs(pair.Value.z - testSectionBounds.center.z) * 2 / testSectionBounds.size.z, offsetRatioOfCenterToBounds);

                testSectionGO.GetComponent<MeshRenderer>().material =
                    GameObject.Instantiate(testSectionGO.GetComponent<MeshRenderer>().material as Material);
                if (offsetRatioOfCenterToBounds > 1)
                {
                    testSectionGO.GetComponent<MeshRenderer>().material.color = new Color(1, 0, 0,
                        Mathf.Max(
                            (offsetRatioOfCenterToBounds - 1) * 2,
                            0.3f));
                    // index counts only the sections drawn in red.
                    index++;
                }
                else
                {
                    testSectionGO.GetComponent<MeshRenderer>().material.color = new Color(0, 1, 0,
                        Mathf.Max(
                            (1 - offsetRatioOfCenterToBounds), 
                            0.2f));
                }
            }
        }

        NumOfStablityIssues = index;
    }

    /// <summary>
    /// Runs a depth-first walk over direct clutch-power links, starting from every part of the
    /// chunk. Parts outside the chunk, together with the outside parts linked to them, form the
    /// returned groups. When such a part links back into the chunk, those connecting points are
    /// added to its group. Example: for chunk {A, B} with links A–C, C–D and B–E, the result is {E}
    /// with the points E–B and {C, D} with the points C–A.
    /// </summary>
    private ICollection<Group> getConnectingGroupForAChunk(ConnectivityTool connectivityTool, Group targetGroup)
    {
        var testStack = new Stack<LDrawPart>();
        var alreadyTestedPartSet = new HashSet<LDrawPart>();
        var partToConnectingGroupMap = new Dictionary<LDrawPart, Group>();
        var groupList = new List<Group>();

        // We should save this part if we directly pass it to chunk connecting checking to avoid x2 evaluating.
        foreach (var part in targetGroup.PartsSet)
        {
            testStack.Push(part);
            // Chunk parts are marked as visited up front, so the walk never re-enters the chunk
            // through a neighbour.
            alreadyTestedPartSet.Add(part);
        }

        Group connectingGroup = null;
        bool isPartFromTargetGroup = false;
        while (testStack.Count != 0)
        {
            var testPart = testStack.Pop();

            // We can't add the part to a connecting group until we confirm it's a connecting group after parsing over connectives.
            if (!(isPartFromTargetGroup = targetGroup.PartsSet.Contains(testPart)) &&
                !partToConnectingGroupMap.TryGetValue(testPart, out connectingGroup))
            {
                connectingGroup = new Group();
                connectingGroup.PartsSet.Add(testPart);
                partToConnectingGroupMap.Add(testPart, connectingGroup);
                groupList.Add(connectingGroup);
            }

            // A part with no entry in the map has no clutch-power links and only ends up in its
            // own group.
            if (connectivityTool.partToDirectlyConnectingPartListWithClutchPowerMap.TryGetValue(testPart,
                out var directlyConnectingPartList))
            {
                foreach (var pair in directlyConnectingPartList)
                {
                    if (!isPartFromTargetGroup)
                    {
                        if (targetGroup.PartsSet.Contains(pair.Key))
                        {
                            connectingGroup.connectingPointsList.AddRange(pair.Value);
                        }
                        else
                        {
                            connectingGroup.PartsSet.Add(pair.Key);
                            partToConnectingGroupMap[pair.Key] = connectingGroup;
                        }
                    }
                    
                    // Each part is pushed at most once, so the walk ends after visiting every
                    // reachable part a single time.
                    if (!alreadyTestedPartSet.Contains(pair.Key))
                    {
                        testStack.Push(pair.Key);
                        alreadyTestedPartSet.Add(pair.Key);
                    }
                }
            }
        }

        return groupList;
    }

    #endregion
}

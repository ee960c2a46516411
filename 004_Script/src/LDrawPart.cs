/*
 * Represents one placed part reference inside a model: its color, 4x4 transform, inversion state,
 * hidden flag, UID and the LDrawModel it instances. initWithLine turns a part line into the
 * transform, the name and the flags, and writeToBuilder writes the line back out. The model is
 * looked up in ModelLibrary either at once or on the first Model read. Several lazy caches depend
 * on the model and the transform: connectivity, stud and hole matrix items, bounds vertices and
 * corners. They are dropped whenever either one changes. When the model is a saved sub-model, the
 * part subscribes to its modify and rename events and passes changes on to its own listeners and
 * up to its parent model.
 */
using System;
using System.Collections.Generic;
using Script.LDrawFiles;
using Script.Physics;
using Script.Supports;
using Serilog;
using Studio.Connectivity;
using Studio.Common;
using Unity.Profiling;
using UnityEngine;

public class LDrawPart : LDrawPrimitive, ICollapsable, ITransformable
{
    /// <summary>
    /// Profiler marker that wraps each initWithLine call, so parsing cost shows up in the Unity
    /// Profiler.
    /// </summary>
    private static readonly ProfilerMarker s_InitWithLineMarker = new ProfilerMarker("LDrawPart.InitWithLine");
    /// <summary>
    /// Static hook that HandleModelModified raises for every part, alongside the per-instance
    /// onModelModified.
    /// </summary>
    public static LDrawPart.LDrawPartDelegate onModelModified_s;
    /// <summary>
    /// Eight world-space corners under the current transform; null means stale, and
    /// getBoundsVertices rebuilds it.
    /// </summary>
    private Vector3[]                      cachedBoundsVertices;
    /// <summary>
    /// Min and max of the model's axis-aligned bounds under the current transform. Each is valid
    /// only while its flag below is true, and a single getBounds call fills both.
    /// </summary>
    private Vector3                        cachedLeftTopNearCorner;
    private Vector3                        cachedRightBottomFarCorner;
    /// <summary>
    /// Per-part connectivity entries with this part set as parent; null means not built yet.
    /// </summary>
    private List<IConnectivity>            connectivityList;
    private List<MatrixItem>               holeMatrixItemList;
    /// <summary>
    /// Inversion state. initWithLine toggles it when the parsed matrix is mirrored, and invert
    /// toggles it again.
    /// </summary>
    protected bool                         isInverted;
    private bool                           isSelected;
    public  bool                           isValidCachedLeftTopNearCorner;
    private bool                           isValidCachedRightBottomFarCorner;
    private LDrawModel                     model;
    public  LDrawPart.LDrawPartDelegate    onEnableStateChanged;
    public  LDrawPart.LDrawPartDelegate    onModelModified;
    public  LDrawPart.LDrawPartDelegate    onModelRenamed;
    public  LDrawPart.LDrawPartDelegate    onPrepareModelModified;
    public  LDrawPart.LDrawPartDelegate    onSelectionStateChanged;
    private string                         partName;
    private List<MatrixItem>               studMatrixItemList;
    private Matrix4x4 transform;
    public  bool      useLOD1;
    private bool      isEnabled  = true;
    /// <summary>
    /// Starts true, so a part counts as removed until initWithLine succeeds or IsRemoved is
    /// cleared.
    /// </summary>
    private bool      mIsRemoved = true;

    public const string ParseIsPartHiddenBoolParameterError = "Failed to parse expected Is Part Hidden bool parameter";

    /// <summary>
    /// Assigns an empty model straight to the field, so no subscription or notification happens;
    /// the copy constructor chains through here.
    /// </summary>
    public LDrawPart()
    {
        transform = Matrix4x4.identity;
        model     = new LDrawModel();
        IsRemoved = true;
    }

    /// <summary>
    /// Resolves the model through the Model setter, so it subscribes and raises onModelModified;
    /// mIsRemoved keeps its default of true.
    /// </summary>
    public LDrawPart(string partName)
    {
        transform     = Matrix4x4.identity;
        this.partName = partName;
        Model         = ModelLibrary.Instance.getModelForFileName(partName);
    }

    /// <summary>
    /// Because &amp; binds tighter than ||, a new model is built when the source is a saved
    /// sub-model and makeANewModel is set, or whenever the source model is generated from a mesh or
    /// a string. Otherwise the model is shared, and the part name follows the new model's file name
    /// only when one was built.
    /// </summary>
    public LDrawPart(LDrawPart original, bool makeANewModel = false, LDrawFile targetFile = null, bool registerToLoadedFile = true) : this()
    {
        colorCode  = original.ColorCode;
        PartName   = original.PartName;
        ParentStep = original.ParentStep;
        useLOD1    = original.useLOD1;
        if (original.Model != null && (original.Model.IsSavedAsSubModel & makeANewModel || original.model.IsModelForGeneratedMesh || original.model.IsModelForGeneratedString))
        {
            Model    = new LDrawModel(targetFile, original.model, makeANewModel, registerToLoadedFile);
            partName = model.FileName;
        }
        else
        {
            Model = original.Model;
        }
        // Writes the field directly, so TransformChanged is not raised for the copy.
        transform = original.TransformMatrix;
    }

    /// <summary>
    /// Setting this cascades to every part inside a saved sub-model, recursing through nested
    /// sub-models via each child's setter. Restoring (false) always cascades; removing cascades
    /// only when the model reports no assigned part in the world.
    /// </summary>
    public bool IsRemoved
    {
        get => mIsRemoved;
        set {
            mIsRemoved = value;
            if (Model != null && Model.IsSavedAsSubModel && (!mIsRemoved || !model.IsHaveAssignedPartInWorld))
                foreach (LDrawPart ldrp in model.SubLDrawPartsList)
                    ldrp.IsRemoved = mIsRemoved;
        }
    }

    /// <summary>
    /// Raises onEnableStateChanged on every set, even when the value is unchanged.
    /// </summary>
    public bool IsEnabled
    {
        get => isEnabled;
        set {
            isEnabled = value;
            if (onEnableStateChanged != null)
                onEnableStateChanged(this);
        }
    }

    /// <summary>
    /// Unlike IsEnabled, notifies only on an actual change.
    /// </summary>
    public bool IsSelected
    {
        get => isSelected;
        set {
            if (isSelected != value)
            {
                isSelected = value;
                if (onSelectionStateChanged != null)
                    onSelectionStateChanged(this);
            }
        }
    }

    public long UID { get; set; }

    /// <summary>
    /// Built on first read and cached until Model is set or revalCache runs. Sub-models and models
    /// with an original filename gather the connectivity of their child parts, while other parts
    /// copy the database list for their file. If the database has not loaded physics for the file,
    /// the field stays null and null is returned, so the next read tries again.
    /// </summary>
    public List<IConnectivity> ConnectivityList
    {
        get {
            if (Model != null && connectivityList == null)
            {
                if (model.IsUserLevelSubModel || !string.IsNullOrEmpty(model.OriginalFilename))
                {
                    // Generation for a flexed flexible brick runs before the child loop reads the
                    // children's connectivity.
                    if (model.IsFlexedFlexibleBrick)
                        FlexibleBrickManager.Instance.generateConnectivityForFlexibleBrick(this);

                    connectivityList = new List<IConnectivity>();

                    for (int i = 0; i < model.Steps.Count; i++)
                    {
                        LDrawStep step = model.Steps[i];

                        for (int j = 0; j < step.SubPrimitives.Count; j++)
                        {
                            LDrawPrimitive primitive = step.SubPrimitives[j];

                            // Each child's list is built lazily by this same getter. Each entry is
                            // reparented to this part and premultiplied by the child's transform
                            // to put it in this part's local space; for example, a child
                            // translated by (20,0,0) moves an entry at its origin to (20,0,0).
                            if (primitive is LDrawPart LDrawPart)
                            {
                                ConnectivityFile file = TemporaryPhysicsService.Instance
                                                                               .GetACopyOfConnectivityFile(new ConnectivityFile
                                                                               {
                                                                                   ConnectivityList = LDrawPart.ConnectivityList
                                                                               });
                                if (file != null)
                                    foreach (IConnectivity conn in file.ConnectivityList)
                                    {
                                        conn.ParentTransformable = this;
                                        conn.TransformMatrix     = LDrawPart.TransformMatrix * conn.TransformMatrix;

                                        conn.updateConnectivityOrientationInfo();

                                        connectivityList.Add(conn);
                                    }
                            }
                        }
                    }

                    // For a 3 mm hose with control points, the gathered list is also stored on the
                    // model as its control-point connectivity.
                    if (model.IsFlexedFlexibleBrick && Model.PartInfo.flexiblePartType == FlexiblePartType.Hose_3mm && Model.ControlPointPositionForFlexiblePart != null)
                        model.ControlPointConnForFlexiblePart = connectivityList;

                    return connectivityList;
                }

                // The model-level list is fetched from the database once and stored on the model;
                // each part then takes its own copy and sets itself as both parent and original
                // parent on every entry.
                if (
                    ConnectivityDatabaseService.Instance.IsPhysicsForModelLoaded(Model.FileName))
                {
                    if (model.ConnectivityList == null)
                        model.ConnectivityList = ConnectivityDatabaseService.Instance.GetPhysicsListForModel(Model.FileName);

                    connectivityList = new List<IConnectivity>();

                    if (model.ConnectivityList != null)
                    {
                        ConnectivityFile file = TemporaryPhysicsService.Instance
                                                                       .GetACopyOfConnectivityFile(new ConnectivityFile
                                                                       {
                                                                           ConnectivityList = model.ConnectivityList
                                                                       });
                        if (file != null)
                            foreach (IConnectivity conn in file.ConnectivityList)
                            {
                                conn.ParentTransformable         = this;
                                conn.OriginalParentTransformable = this;
                                connectivityList.Add(conn);
                                conn.updateConnectivityOrientationInfo();
                            }
                    }
                }
            }

            return connectivityList;
        }
        set => connectivityList = value;
    }

    public List<LDrawPart> AllSubBricks
    {
        get {
            if (Model == null)
                return null;

            return model.SubLDrawPartsList;
        }
    }

    /// <summary>
    /// Flattens the matrix items of all stud connectivities, keeping those with an altitude other
    /// than -1 or 0 and refreshing each one's orientation as it is collected. The result is built
    /// once and cached; with no connectivity an empty array is returned and nothing is cached.
    /// </summary>
    public IReadOnlyList<MatrixItem> StudMatrixItemList
    {
        get {
            if (studMatrixItemList == null && ConnectivityList != null)
            {
                studMatrixItemList = new List<MatrixItem>();
                foreach (IConnectivity connectivity in ConnectivityList)
                    if (connectivity.ConnectivityType == ConnectivityType.Stud)
                        if (connectivity is Stud stud)
                            for (int j = 0; j < stud.MatrixItems.GetLength(0); j++)
                            for (int k = 0; k < stud.MatrixItems.GetLength(1); k++)
                                if (stud.MatrixItems[j, k].Altitude != -1 &&
                                    stud.MatrixItems[j, k].Altitude != 0)
                                {
                                    stud.MatrixItems[j, k].updateConnectivityOrientationInfo();

                                    studMatrixItemList.Add(stud.MatrixItems[j, k]);
                                }
            }

            return (IReadOnlyList<MatrixItem>)studMatrixItemList ?? Array.Empty<MatrixItem>();
        }
        // Reuses a List argument as is, copies any other list, and null clears the cache so the
        // next read rebuilds it.
        set => studMatrixItemList = value is List<MatrixItem> list ? list : value == null ? null : new List<MatrixItem>(value);
    }

    /// <summary>
    /// Works like StudMatrixItemList but for holes, and skips the outer row and column on every
    /// side. A 4x4 hole matrix contributes at most its inner 2x2 items, and a matrix 2 or fewer
    /// wide contributes none.
    /// </summary>
    public IReadOnlyList<MatrixItem> HoleMatrixItemList
    {
        get {
            if (holeMatrixItemList == null && ConnectivityList != null)
            {
                holeMatrixItemList = new List<MatrixItem>();
                foreach (IConnectivity connectivity in ConnectivityList)
                    if (connectivity.ConnectivityType == ConnectivityType.Hole)
                        if (connectivity is Hole hole)
                            for (int j = 1; j < hole.MatrixItems.GetLength(0) - 1; j++)
                            for (int k = 1; k < hole.MatrixItems.GetLength(1) - 1; k++)
                            {
                                if (hole.MatrixItems[j, k].Altitude != -1 &&
                                    hole.MatrixItems[j, k].Altitude != 0)
                                {
                                    hole.MatrixItems[j, k].updateConnectivityOrientationInfo();

                                    holeMatrixItemList.Add(hole.MatrixItems[j, k]);
                                }
                            }
            }

            return (IReadOnlyList<MatrixItem>)holeMatrixItemList ?? Array.Empty<MatrixItem>();
        }
        set => holeMatrixItemList = value is List<MatrixItem> list ? list : value == null ? null : new List<MatrixItem>(value);
    }

    public bool IsInverted
    {
        get => isInverted;
        set => isInverted = value;
    }

    /// <summary>
    /// True when the inversion flag disagrees with the mirroring of the matrix. Parsing a mirrored
    /// matrix (Det -1) toggles isInverted from false to true, giving true != true = false. So only
    /// inversion beyond the mirror itself is written back as INVERTNEXT.
    /// </summary>
    public bool IsInvertedByFlag => IsInverted != Det < 0;

    public string PartName
    {
        get => partName;
        set => partName = value;
    }

    /// <summary>
    /// Replaces the model without unsubscribing, subscribing, clearing caches or raising any event.
    /// </summary>
    public LDrawModel ModelWONotification
    {
        set => model = value;
    }

    /// <summary>
    /// Reading while the field is null tries to load the model from ModelLibrary through
    /// revalCache, so a read still returns null while the file is not loaded.
    /// </summary>
    public LDrawModel Model
    {
        get {
            if (model == null)
                revalCache();

            return model;
        }
        // Listeners get onPrepareModelModified before the swap. The old model's subscriptions and
        // sub-model handlers are removed before the new model's are added. Caches are cleared
        // before onModelModified fires, so handlers rebuild from the new model.
        set {
            if (onPrepareModelModified != null)
                onPrepareModelModified(this);
            if (model != null)
            {
                model.Unsubscribe(this);
                if (model.IsSavedAsSubModel)
                {
                    EventDelegate.Remove(model.onModelModified, HandleModelModified);
                    EventDelegate.Remove(model.onModelRenamed,  HandleModelRenamed);
                    model.UnsubscribeSubModel(this);
                }
            }

            model = value;
            if (model != null)
            {
                model.Subscribe(this);
                if (model.IsSavedAsSubModel)
                {
                    EventDelegate.Add(model.onModelModified, HandleModelModified);
                    EventDelegate.Add(model.onModelRenamed,  HandleModelRenamed);
                    model.SubscribeForSubModel(this);
                }
            }

            cachedBoundsVertices = null;
            connectivityList     = null;
            studMatrixItemList   = null;
            holeMatrixItemList   = null;
            if (onModelModified != null)
                onModelModified(this);
        }
    }

    /// <summary>
    /// Determinant of the upper-left 3x3 of the last parsed matrix; a negative value means
    /// mirrored. It defaults to 1 for parts not parsed from a line and is not recomputed when
    /// TransformMatrix is set.
    /// </summary>
    public float Det = 1f;

    /// <summary>
    /// Reads the translation column, with w dropped by the Vector4-to-Vector3 conversion. Setting
    /// writes only m03, m13 and m23, leaving rotation and scale intact, then clears cached bounds
    /// and raises TransformChanged.
    /// </summary>
    public Vector3 Position
    {
        get => transform.GetColumn(3);
        set {
            transform.m03 = value.x;
            transform.m13 = value.y;
            transform.m23 = value.z;
            clearTransformRelatedCache();
            this.TransformChanged?.Invoke();
        }
    }

    public Quaternion Rotation => transform.GetQuaternionFromTransformMatrix();

    /// <summary>
    /// Per-axis scale is the length of each basis column; for example, a column 0 of (2,0,0) gives
    /// an x scale of 2. A mirrored axis still yields a positive length.
    /// </summary>
    public Vector3 Scale => new Vector3(transform.GetColumn(0).magnitude, transform.GetColumn(1).magnitude, transform.GetColumn(2).magnitude);

    /// <summary>
    /// Transform-derived caches are cleared before TransformChanged fires, so subscribers read
    /// fresh bounds.
    /// </summary>
    public  Matrix4x4 TransformMatrix
    {
        get => transform;
        set {
            transform = value;
            clearTransformRelatedCache();
            this.TransformChanged?.Invoke();
        }
    }
    public event Action TransformChanged;

    /// <summary>
    /// Clears only the caches that depend on this part's transform; connectivity and matrix-item
    /// lists are kept in local space and survive.
    /// </summary>
    private void clearTransformRelatedCache()
    {
        this.cachedBoundsVertices              = null;
        this.isValidCachedLeftTopNearCorner    = false;
        this.isValidCachedRightBottomFarCorner = false;
    }

    /// <summary>
    /// Always resolves the model immediately.
    /// </summary>
    public override bool initWithLine(ReadOnlySpan<char> line)
    {
        return initWithLine(line, true);
    }

    /// <summary>
    /// Parses the color, then the extra fields of type 10 and 11 lines, then the matrix, and
    /// finally the remaining text as the part name, with backslashes turned into slashes. Returns
    /// false only for an empty line; a malformed hidden flag throws. With withCache false the model
    /// is left null and resolved on the first Model read.
    /// </summary>
    public bool initWithLine(ReadOnlySpan<char> line, bool withCache = true)
    {
        using (s_InitWithLineMarker.Auto())
        {
            if (line.IsEmptyOrNull())
                return false;
            ReadOnlySpan<char> colorCodeString = LDrawLineParsingTool.ParseLDrawColor(line, out var lastIndex);
            colorCode = StudioColor.parseColorCodeFromString(colorCodeString.ToString());
            // Skips spaces so startIndex lands on the first field after the color.
            while (lastIndex < line.Length && line[lastIndex] == ' ')
                lastIndex++;

            int startIndex = lastIndex;

            // Type 10 and 11 lines carry extra fields between the color and the matrix, and
            // startIndex is moved past them.
            if (line.StartsWith("10".AsSpan()) || line.StartsWith("11".AsSpan()))
                ParseExtraPartsInformation(line, startIndex, out startIndex);

            LDrawLineParsingTool.ParseMatrix4x4ForLDrawPart(line, startIndex, out lastIndex, out Matrix4x4 matrix);
            // NaN entries are patched here, but Det below is computed from the unpatched matrix.
            transform = ReplaceNaNWithIdentityMatrixValues(matrix);

            partName = line[lastIndex..].TrimStart().ToString().Replace('\\', '/');

            // Rule of Sarrus over the upper-left 3x3 block. A matrix that mirrors only x (m00 =
            // -1, m11 = m22 = 1, the rest 0) gives Det = -1 and toggles isInverted.
            Det = matrix.m00 * matrix.m11 * matrix.m22 +
                  matrix.m01 * matrix.m12 * matrix.m20 +
                  matrix.m02 * matrix.m10 * matrix.m21 -
                  matrix.m02 * matrix.m11 * matrix.m20 -
                  matrix.m01 * matrix.m10 * matrix.m22 -
                  matrix.m00 * matrix.m12 * matrix.m21;
            if (Det < 0)
                isInverted = !isInverted;

            if (withCache)
                revalCache();
            else
                model = null;
            // Writes the field directly, so no cascade to sub-parts happens here.
            mIsRemoved = false;
            return true;
        }
    }

    /// <summary>
    /// Each NaN entry takes the identity's value at the same position: a NaN on the diagonal
    /// becomes 1 and anywhere else 0, so a fully NaN matrix becomes the identity.
    /// </summary>
    private static Matrix4x4 ReplaceNaNWithIdentityMatrixValues(Matrix4x4 inputMatrix)
    {
        Matrix4x4 identityMatrix = Matrix4x4.identity;

        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
                if (float.IsNaN(inputMatrix[i, j]))
                    inputMatrix[i, j] = identityMatrix[i, j];
        return inputMatrix;
    }

    /// <summary>
    /// For "11" lines the fields are the UID, the hidden flag, then one more token; "10" lines
    /// start at the hidden flag. lastIndex comes back as the position just after that last token,
    /// where the matrix starts.
    /// </summary>
    private void ParseExtraPartsInformation(ReadOnlySpan<char> line, int startIndex, out int lastIndex)
    {
        if (line.StartsWith("11".AsSpan()))
        {
            int tempLastIndexForString = line[startIndex..].IndexOf(' ');
            // An unparsable UID leaves UID unchanged instead of failing.
            if (long.TryParse(line[startIndex..(startIndex + tempLastIndexForString)], out long uid))
                UID = uid;

            startIndex += tempLastIndexForString;

            while (startIndex < line.Length && line[startIndex] == ' ')
                startIndex++;
        }

        int lastIndexForString = line[startIndex..].IndexOf(' ');

        // bool.TryParse accepts True or False in any letter case, which matches what
        // writeToBuilder emits; anything else aborts parsing with an exception that quotes the
        // line.
        if (!bool.TryParse(line[startIndex..(startIndex + lastIndexForString)], out isHidden))
            throw new Exception($"{ParseIsPartHiddenBoolParameterError} in {line.ToString()}");

        startIndex += lastIndexForString;

        while (startIndex < line.Length && line[startIndex] == ' ')
            startIndex++;

        // The token after the hidden flag is skipped without being read; writeToBuilder always
        // writes 0 there.
        int oldStartIndex = startIndex;

        int tempLastIndexForUIDString = line[startIndex..].IndexOf(' ');
        lastIndex =  oldStartIndex + tempLastIndexForUIDString;
    }

    /// <summary>
    /// Runs when a saved sub-model changes. Prepare listeners fire first, then the model reference
    /// is dropped and fetched again from the library with fresh caches. Instance and static
    /// listeners are told next. The change is then forwarded to the enclosing model when it is
    /// itself a saved sub-model, so edits bubble up through nesting.
    /// </summary>
    private void HandleModelModified()
    {
        if (onPrepareModelModified != null)
            onPrepareModelModified(this);
        model = null;
        revalCache();
        onModelModified?.Invoke(this);
        onModelModified_s?.Invoke(this);
        if (ParentStep != null && ParentStep.ParentModel != null && ParentStep.ParentModel.IsSavedAsSubModel)
            ParentStep.ParentModel.notifyModified();
    }

    /// <summary>
    /// Keeps partName in step with the renamed sub-model, so writeToBuilder and generateKey use the
    /// new name.
    /// </summary>
    private void HandleModelRenamed()
    {
        if (model != null)
            partName = model.FileName;
        if (onModelRenamed != null)
            onModelRenamed(this);
    }

    /// <summary>
    /// Clears every cache, then loads a model only when none is held and the library already has
    /// partName loaded at the chosen LOD. In every other case the field ends up null, even when a
    /// model was already held, so the next Model read reloads it. Subscription mirrors the Model
    /// setter but raises no events.
    /// </summary>
    private void revalCache()
    {
        connectivityList   = null;
        studMatrixItemList = null;
        holeMatrixItemList = null;
        clearTransformRelatedCache();
        if (model == null && ModelLibrary.Instance.isModelLoaded(partName, useLOD1))
        {
            model = ModelLibrary.Instance.getModelForFileName(partName, useLOD1);
            if (model != null)
            {
                model.Subscribe(this);
                if (model.IsSavedAsSubModel)
                {
                    model.SubscribeForSubModel(this);
                    EventDelegate.Add(model.onModelModified, HandleModelModified);
                    EventDelegate.Add(model.onModelRenamed,  HandleModelRenamed);
                }
            }
        }
        else
        {
            model = null;
        }
    }

    /// <summary>
    /// Toggles only the flag; the transform and Det are unchanged.
    /// </summary>
    public override void invert()
    {
        isInverted = !isInverted;
    }

    /// <summary>
    /// Returns null when the model is missing, not fully loaded, or neither rendered as a sub-model
    /// nor optimized. In that case the null is not cached, and the corners are recomputed on each
    /// call.
    /// </summary>
    public Vector3[] getBoundsVertices()
    {
        if (cachedBoundsVertices == null)
            cachedBoundsVertices = getBoundsVertices(transform);
        return cachedBoundsVertices;
    }

    /// <summary>
    /// Midpoint of the cached axis-aligned bounds; zero when there is no model.
    /// </summary>
    public Vector3 getCenter()
    {
        Vector3 leftTopNearCorner    = getLeftTopNearCorner();
        Vector3 rightBottomFarCorner = getRightBottomFarCorner();
        return (leftTopNearCorner + rightBottomFarCorner) / 2;
    }

    /// <summary>
    /// Same as getCenter but for a hypothetical transform, without touching the cache.
    /// </summary>
    public Vector3 getCenter(Matrix4x4 newTransform)
    {
        Vector3 leftTopNearCorner    = getLeftTopNearCorner(newTransform);
        Vector3 rightBottomFarCorner = getRightBottomFarCorner(newTransform);
        return (leftTopNearCorner + rightBottomFarCorner) / 2;
    }

    /// <summary>
    /// Keeps the center's x and z but takes y from the max corner. Bounds min (0,-24,0) and max
    /// (20,0,20) give a center of (10,-12,10) and a bottom center of (10,0,10).
    /// </summary>
    public Vector3 getBottomCenter()
    {
        Vector3 leftTopNearCorner    = getLeftTopNearCorner();
        Vector3 rightBottomFarCorner = getRightBottomFarCorner();
        Vector3 center               = (leftTopNearCorner + rightBottomFarCorner) / 2;
        center.y = rightBottomFarCorner.y;
        return center;
    }

    /// <summary>
    /// Either corner getter fills both corners from one getBounds call, so calling the other
    /// afterwards costs nothing until the transform changes.
    /// </summary>
    public Vector3 getLeftTopNearCorner()
    {
        if (Model == null)
            return Vector3.zero;
        if (!isValidCachedLeftTopNearCorner)
        {
            var bound = model.getBounds(transform);
            cachedLeftTopNearCorner = bound.min;
            cachedRightBottomFarCorner = bound.max;
            isValidCachedLeftTopNearCorner = true;
            isValidCachedRightBottomFarCorner = true;
        }

        return cachedLeftTopNearCorner;
    }

    public Vector3 getLeftTopNearCorner(Matrix4x4 newTransform)
    {
        if (Model == null)
            return Vector3.zero;

        return model.getBounds(newTransform).min;
    }

    public Vector3 getRightBottomFarCorner()
    {
        if (Model == null)
            return Vector3.zero;
        if (!isValidCachedRightBottomFarCorner)
        {
            var bound = model.getBounds(transform);
            cachedLeftTopNearCorner = bound.min;
            cachedRightBottomFarCorner = bound.max;
            isValidCachedLeftTopNearCorner = true;
            isValidCachedRightBottomFarCorner = true;
        }

        return cachedRightBottomFarCorner;
    }

    /// <summary>
    /// Reads the field rather than Model, so unlike the other corner getters it never triggers a
    /// library lookup and returns zero while the model is unloaded.
    /// </summary>
    public Vector3 getRightBottomFarCorner(Matrix4x4 newTransform)
    {
        if (model == null) return Vector3.zero;

        return model.getBounds(newTransform).max;
    }

    /// <summary>
    /// Same gating and transform as getBoundsVertices, but over the model's visible-only bound
    /// vertices, and never cached.
    /// </summary>
    public Vector3[] GetBoundsVerticesOfVisibleOnly(Matrix4x4 newTransform)
    {
        if (Model == null)
            return null;

        if (!Model.IsFullyLoaded)
            return null;
        if (!Model.IsRenderedAsSubModel && !Model.IsOptimized)
            return null;

        Vector3[] vertices  = model.GetBoundVerticesOfVisibleOnly();
        Vector3[] corners = new Vector3[8];

        for (int i = 0; i < vertices.Length; i++)
        {
            corners[i] = newTransform.MultiplyPoint(vertices[i]);
        }

        return corners;
    }

    /// <summary>
    /// Maps the model's local bound vertices through the full newTransform matrix; returns null
    /// under the same conditions as the cached overload.
    /// </summary>
    public Vector3[] getBoundsVertices(Matrix4x4 newTransform)
    {
        if (Model == null)
            return null;

        if (!Model.IsFullyLoaded)
            return null;
        if (!Model.IsRenderedAsSubModel && !Model.IsOptimized)
            return null;
        Vector3[] vertices = model.getBoundVertices();
        Vector3[] corners = new Vector3[8];

        for (int i = 0; i < vertices.Length; i++)
        {
            corners[i] = newTransform.MultiplyPoint(vertices[i]);
        }

        return corners;
    }

    /// <summary>
    /// Recolors the leaf parts under a user-level sub-model, recursing into nested user-level
    /// sub-models instead of recoloring them. Does nothing when this part's model is not a
    /// user-level sub-model.
    /// </summary>
    public void forceUpdateSubPartsColor(int colorCode)
    {
        if (Model != null && Model.IsUserLevelSubModel)
            foreach (LDrawPart ldp in Model.SubLDrawPartsList)
                if (ldp.Model != null && ldp.Model.IsUserLevelSubModel)
                    ldp.forceUpdateSubPartsColor(colorCode);
                else
                    ldp.ColorCode = colorCode;
    }

    /// <summary>
    /// Writes one part line with no trailing line break, preceded by "0 BFC INVERTNEXT\r\n" when
    /// IsInvertedByFlag is true. oldVersion writes a type 1 line; otherwise a type 11 line with the
    /// UID, the hidden flag and a 0 field before the matrix.
    /// </summary>
    public override void writeToBuilder(bool withBLId, System.Text.StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        string  colorString = colorCode.ToString();
        // The lowercased name is also the dictionary key, so nameConversionDic entries must be
        // keyed in lower case.
        string  partName    = this.partName.ToLower();
        Matrix4x4 mat         = TransformMatrix;
        if (withBLId)
        {
            colorString = ColorLibrary.Instance.GetBLColorIdFromLDrawId(colorCode).ToString();
            partName    = PartIdInfoManager.Instance.GetEmbeddingFileName(Model);
        }
        else if (nameConversionDic != null && nameConversionDic.TryGetValue(partName, out string embedFileName))
        {
            partName = embedFileName;
        }

        // Negative color codes are written as the LDraw direct color "0x2" plus RGB hex, and this
        // replaces the withBLId color too.
        if (colorCode < 0)
        {
            String rgbHex = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).toRGBHexString();
            colorString = "0x2" + rgbHex;
        }

        if (IsInvertedByFlag)
            stringBuilder.Append("0 BFC INVERTNEXT\r\n");


        if (oldVersion)
        {
            // Entries pairing z with x or y are negated (m02, m12, m20, m21 and the z
            // translation), which mirrors the z axis on output while m22 keeps its sign.
            // Translations are first rounded to 0.00001, and invariant culture keeps the decimal
            // point the same in every locale.
            stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "1 {0} {1:f6} {2:f6} {3:f6} {4:f6} {5:f6} {6:f6} {7:f6} {8:f6} {9:f6} {10:f6} {11:f6} {12:f6} {13}",
                                       colorString,
                                       roundFloat(mat.m03), roundFloat(mat.m13), roundFloat(-mat.m23),
                                       mat.m00, mat.m01, -mat.m02,
                                       mat.m10, mat.m11, -mat.m12,
                                       -mat.m20, -mat.m21, mat.m22,
                                       partName);
        }
        else
        {
            // The UID is spliced into the format string itself, so the remaining placeholders are
            // numbered from 1.
            stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "11 {0} " + $"{UID} " + "{1} {2} {3:f6} {4:f6} {5:f6} {6:f6} {7:f6} {8:f6} {9:f6} {10:f6} {11:f6} {12:f6} {13:f6} {14:f6} {15}",
                                       colorString, IsHided, 0,
                                       roundFloat(mat.m03), roundFloat(mat.m13), roundFloat(-mat.m23),
                                       mat.m00, mat.m01, -mat.m02,
                                       mat.m10, mat.m11, -mat.m12,
                                       -mat.m20, -mat.m21, mat.m22,
                                       partName);
        }
    }

    /// <summary>
    /// The key is the name plus the color code: partName "a.dat" with color 4 gives "a.dat_4". It
    /// is empty when there is no model.
    /// </summary>
    public String generateKey()
    {
        //Because modified Flexible Brick & Assembly Brick have user-level Submodel and the filename is updated by User
        if (Model == null)
            return "";

        if (Model.IsModifiedFlexibleOrAssemblyBrick)
            return model.OriginalFilename + "_" + ColorCode;

        //Use the original file name to create key for all normal parts.
        return partName + "_" + ColorCode;
    }

    /// <summary>
    /// Callback type shared by all the per-part notifications above.
    /// </summary>
    public delegate void LDrawPartDelegate(LDrawPart part);
}

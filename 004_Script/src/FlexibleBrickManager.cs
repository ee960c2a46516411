/*
 * Turns a flexible part (chain, hose, string or soft axle) into an editable rope simulation and
 * tears it down again. ActivateFlexibleBrick gives the part its own copy of its model, registered
 * as a sub-model of the loaded file, then dispatches on the part's flexible type to a routine that
 * finds the two end children by name prefix, configures a MegaRope component on the part's game
 * object and starts it. While a part is active, mouse handling picks a rope mass with
 * getMegaRopeMass, stores it in DraggingMass and moves it with forceAFlexibleMass or
 * translateAFlexibleMass. DeactiveFlexibleBrick clears that state; it runs when the selection is
 * cleared, when the tool mode leaves the flexible tool, or when another part is activated. The
 * state is shared through the static Instance set by the injected constructor.
 */
using UnityEngine;
using Studio.Connectivity;
using System.Collections.Generic;
using System;
using System.Linq;
using Script.Services;

using Serilog;
using Zenject;

/// <summary>
/// Holds at most one active flexible part at a time, together with its rope component, its two end
/// parts and the rope mass being dragged. Initialize must run after construction so that leaving
/// the flexible tool mode deactivates the part.
/// </summary>
public class FlexibleBrickManager : IInitializable
{
    #region Attributes

    /// <summary>
    /// The tip names below are matched as prefixes of child game object names, so a child named
    /// with any suffix after the file name still counts as an end of the matching flexible type.
    /// </summary>
    const string k_Hose2mmTabPartName = "27965k01.dat";
    const string k_Hose3mmTipPartName = "u9053.dat";
    const string k_HoseTipPartName = "79.dat";
    const string k_HoseTabPartName = "750.dat";
    const string k_HoseTabVariantPartName = "752.dat"; // BL216-2848 HOSE TUBE 4.5L WITH COUPLING AIR TRAINED PULLER
    const string k_AxleTipPartName = "softaxleendtip.dat";
    const string k_ChainTipPartName = "208.dat";
    const string k_ChainTipVariantPartName = "s/15532s01.dat"; // BL203-5407 CHAIN PITCHED 13.75CM 21L COMPLETE
    const string k_StringTipPartName = "572a.dat"; // for string with end loop.
    /// <summary>
    /// Passed to MegaRope.LinkLength by ActivateChain: this value for FlexiblePartType.Chain, the
    /// next one for Chain_Short.
    /// </summary>
    const float k_LinkLength_Chain = 13.75f;
    const float k_LinkLength_Chain_Short = 12.75f;

    private static FlexibleBrickManager _instance = null;
    private ILoadedFileService _loadedFileService;
    private Preferences _preferences;
    DiContainer _container;

    #region Public Data

    /// <summary>
    /// Reassigned by every constructor call, so it points to the most recently constructed manager.
    /// </summary>
    public static FlexibleBrickManager Instance
    {
        get; private set;
    }

    public LDrawPart ActiveFlexibleBrick { set; get; }
    /// <summary>
    /// Set by each Activate* routine and by DeactiveFlexibleBrick, which sets it back to null; the
    /// drag and mass lookup methods read it without a null check, so they are only meaningful while
    /// a part is active.
    /// </summary>
    public MegaRope activeMegaRope;

    /// <summary>
    /// Filled by the end-finding loop of the Activate* routines; if no child matches the tip name,
    /// these keep whatever they held before.
    /// </summary>
    public LDrawPart HeadBrick { set; get; }
    public LDrawPart TailBrick { set; get; }

    //the following is for dragging the mass in chain.
    MegaRopeMass m_DraggingMass;
    /// <summary>
    /// Setting a new value first clears the target-position flag on the mass being replaced, so
    /// assigning null releases the current mass and swapping masses never leaves the old one
    /// pinned.
    /// </summary>
    public MegaRopeMass DraggingMass
    {
        set
        {
            if (m_DraggingMass != null)
            {
                removeForceToFlexibleMass();
            }
            m_DraggingMass = value;
        }
        get { return m_DraggingMass; }
    }

    /// <summary>
    /// Set by getMegaRopeMass to tell whether the returned mass belongs to the head or tail end of
    /// the rope.
    /// </summary>
    public bool IsDraggingMassAEndNode { set; get; }
    #endregion Public Data

    /// <summary>
    /// Optional callbacks: onActivate runs at the end of activation, onPreDeactivate runs before
    /// any deactivation state is cleared, and onDeactivate runs after the part and rope references
    /// are nulled.
    /// </summary>
    public VoidDelegate onActivate = null;
    public VoidDelegate onDeactivate = null;
    public VoidDelegate onPreDeactivate = null;

    #endregion Attributes

    #region remove all brick from selection manager from selection manager

    /// <summary>
    /// Deactivates only when a part is active, so it is harmless to call with nothing active.
    /// </summary>
    private void HandleClearSelectingSubBrick()
    {
        if (ActiveFlexibleBrick != null)
        {
            DeactiveFlexibleBrick();
        }
    }

    #endregion remove all brick from selection manager from selection manager

    #region Operations

    #region Generate a new flexible l draw part

    /// <summary>
    /// Swaps the part's model for a fresh copy made by generateNewFlexibleLDrawModel, so editing
    /// the rope changes only this part's geometry. The part is removed from global connectivity
    /// before the swap and added back after, so connectivity is rebuilt from the new model instead
    /// of the old one. Returns the same part object it was given.
    /// </summary>
    public LDrawPart generateNewFlexibleLDrawPart(LDrawPart part)
    {
        GlobalConnectivityManager.Instance.removePart(part.ParentStep, part);
        var newModel = generateNewFlexibleLDrawModel(part.Model);

        part.PartName = newModel.FileName;
        part.Model = newModel;

        // The copy becomes a sub-model of the loaded file, so the part's new PartName (the copy's
        // file name) resolves to it.
        _loadedFileService.LoadedFile.AddSubModel(newModel, true);


        part.Model.notifyModified();
        GlobalConnectivityManager.Instance.addPart(part);
        return part;
    }

    /// <summary>
    /// Builds a sub-model copy of the given model inside the loaded file. If the copy already
    /// carries an original file name it is kept; otherwise the source model's file name is
    /// recorded, and the description and model name are copied over.
    /// </summary>
    public LDrawModel generateNewFlexibleLDrawModel(LDrawModel model)
    {

        LDrawModel newModel = new LDrawModel(_loadedFileService.LoadedFile, model, false, true);
        newModel.IsSubModel = true;
        if (string.IsNullOrEmpty(newModel.OriginalFilename))
        {
            newModel.OriginalFilename = model.FileName;
        }

        newModel.Description = model.Description;
        newModel.ModelName = model.ModelName;
        return newModel;
    }

    #endregion Generate a new flexible l draw part

    #region Flexible brick Activation


    /// <summary>
    /// Activating a different part first deactivates the current one; activating the part that is
    /// already active skips deactivation but still gives it another fresh model copy. The order
    /// matters: the part must hold its new model and be stored in ActiveFlexibleBrick before the
    /// type-specific routine runs, because those routines read ActiveFlexibleBrick and its drawable
    /// element.
    /// </summary>
    public void ActivateFlexibleBrick(LDrawPart part)
    {
        if (ActiveFlexibleBrick != part)
        {
            DeactiveFlexibleBrick();
        }

        part = generateNewFlexibleLDrawPart(part);

        // Runs physics at 0.01 s steps while editing; DeactiveFlexibleBrick puts it back to 0.05
        // s.
        Time.fixedDeltaTime = 0.01f;

        ActiveFlexibleBrick = part;

        // A flexible type not listed here gets no rope component configured, but the part still
        // becomes active and the tool mode still switches.
        switch (part.Model.PartInfo.flexiblePartType)
        {
            case FlexiblePartType.Chain:
                ActivateChain(k_LinkLength_Chain);
                break;
            case FlexiblePartType.Chain_Short:
                ActivateChain(k_LinkLength_Chain_Short);
                break;
            case FlexiblePartType.Hose:
                ActivateHose();
                break;
            case FlexiblePartType.Hose_3mm:
                ActivateHose_3mm();
                break;
            case FlexiblePartType.Hose_Tab:
                ActivateHose_Tab();
                break;
            case FlexiblePartType.Hose_2mm_Tab:
                ActivateHose_2mm_Tab();
                break;
            case FlexiblePartType.String:
                ActivateString();
                break;
            case FlexiblePartType.SoftAxle:
                ActivateSoftAxle();
                break;
        }

        // Paired with the EventDelegate.Remove in DeactiveFlexibleBrick, so clearing the selection
        // ends the edit.
        EventDelegate.Add(SelectionManager.Instance.onCleared, new EventDelegate.Callback(DeactiveFlexibleBrick));

        if (onActivate != null)
        {
            onActivate.Invoke();
        }

        // Set last, after ActiveFlexibleBrick is assigned; the tool-mode handler from Initialize
        // only deactivates for modes other than FlexibleElementTool, so this change leaves the new
        // part active.
        _preferences.BelleMexConfig.ToolMode = ToolModeT.FlexibleElementTool;
    }

    /// <summary>
    /// Each Activate* routine follows the same steps: sync PartName to the model file name, hand
    /// the model to sub-brick control, find head and tail among the drawable's children, reuse or
    /// add a MegaRope component, set its parameters, then call InitForStudio and enable it.
    /// Parameters are assigned before InitForStudio so that call sees them.
    /// </summary>
    private void ActivateChain(float linkLength = k_LinkLength_Chain)
    {
        if (ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName) == false)
        {
            ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
        }

        ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;

        Transform trans = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;
        activeMegaRope = trans.GetComponent<MegaRope>();

        Transform head = null;
        Transform tail = null;

        // The first child whose name starts with a tip name becomes the head; every later match
        // overwrites the tail, so with three matches the last one wins. With a single match the
        // tail stays null.
        for (int i = 0; i < trans.childCount; i++)
        {
            Transform child = trans.GetChild(i);
            if (child.gameObject.name.StartsWith(k_ChainTipPartName) || child.gameObject.name.StartsWith(k_ChainTipVariantPartName))
            {
                if (head == null)
                {
                    head = child;
                    HeadBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
                else
                {
                    tail = child;
                    TailBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
            }
        }

        // A rope left on the game object by an earlier activation is reused, since deactivation
        // only disables it.
        if (activeMegaRope == null)
        {
            activeMegaRope = trans.gameObject.AddComponent<MegaRope>();
        }

        activeMegaRope.type = MegaRopeType.Chain; // only used for logic, no graphic will be changed.
        activeMegaRope.head = head;
        activeMegaRope.tail = tail;
        activeMegaRope.layer = new LayerMask();
        // A mask with only the bit of the layer named Default set; for example, if that layer
        // index is 0 the mask value is 1.
        activeMegaRope.layer.value = 1 << LayerMask.NameToLayer("Default");
        activeMegaRope.boxsize = 1.0f;
        activeMegaRope.fixedends = true; // does not allow physics to affect overall orientation
        activeMegaRope.radius = 4.5f;

        activeMegaRope.timeStep = 0.01f;
        activeMegaRope.timeScale = 10.0f;
        activeMegaRope.gravity = new Vector3(0, 0, 0);

        activeMegaRope.Mass = 0.01f;
        activeMegaRope.spring = 20f;
        activeMegaRope.damp = 1.0f;
        activeMegaRope.DoCollide = false;
        activeMegaRope.SelfCollide = true;
        activeMegaRope.IsForStudio = true;
        activeMegaRope.solverType = MegaRopeSolverType.Verlet;
        activeMegaRope.DisplayDebug = true;
        activeMegaRope.bounce = 1.0f;
        activeMegaRope.pointMultiplier = 1;

        activeMegaRope.LinkLength = linkLength;

        activeMegaRope.InitForStudio();
        activeMegaRope.enabled = true;
    }

    /// <summary>
    /// Same steps as ActivateChain, with a Hose rope type, a softer spring of 1.0 and the torque
    /// spring settings that the chain routine does not set.
    /// </summary>
    private void ActivateHose()
    {
        if (ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName) == false)
        {
            ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
        }

        ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;

        Transform trans = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;

        activeMegaRope = trans.GetComponent<MegaRope>();

        Transform head = null;
        Transform tail = null;

        for (int i = 0; i < trans.childCount; i++)
        {
            Transform child = trans.GetChild(i);
            if (child.gameObject.name.StartsWith(k_HoseTipPartName))
            {
                if (head == null)
                {
                    head = child;
                    HeadBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
                else
                {
                    tail = child;
                    TailBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
            }
        }

        if (activeMegaRope == null)
        {
            activeMegaRope = trans.gameObject.AddComponent<MegaRope>();
        }

        activeMegaRope.type = MegaRopeType.Hose;
        activeMegaRope.head = head;
        activeMegaRope.tail = tail;
        activeMegaRope.layer = new LayerMask();
        activeMegaRope.layer.value = 1 << LayerMask.NameToLayer("Default");
        activeMegaRope.boxsize = 1.0f;
        activeMegaRope.fixedends = true; // does not allow physics to affect overall orientation
        activeMegaRope.radius = 4.5f;

        activeMegaRope.timeStep = 0.01f;
        activeMegaRope.timeScale = 10.0f;
        activeMegaRope.gravity = new Vector3(0, 0, 0);

        activeMegaRope.Mass = 0.01f;
        activeMegaRope.spring = 1.0f;
        activeMegaRope.damp = 1.0f;
        activeMegaRope.DoCollide = false;
        activeMegaRope.SelfCollide = true;
        activeMegaRope.IsForStudio = true;
        activeMegaRope.solverType = MegaRopeSolverType.Verlet;
        activeMegaRope.DisplayDebug = true;
        activeMegaRope.bounce = 1.0f;

        activeMegaRope.torqueSpringK = 1.0f; // for hose model
        activeMegaRope.torqueSpringK2 = 2.5f; // for hose model
        activeMegaRope.torqueSpringMax = 1.0f;

        activeMegaRope.InitForStudio();
        activeMegaRope.enabled = true;
    }

    /// <summary>
    /// Hose variant with a smaller radius (2.0), lighter masses (0.003) and self-collision turned
    /// off; either of the two tab names marks an end.
    /// </summary>
    private void ActivateHose_Tab()
    {
        if (ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName) == false)
        {
            ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
        }

        ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;

        Transform trans = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;

        activeMegaRope = trans.GetComponent<MegaRope>();

        Transform head = null;
        Transform tail = null;

        for (int i = 0; i < trans.childCount; i++)
        {
            Transform child = trans.GetChild(i);
            if (child.gameObject.name.StartsWith(k_HoseTabPartName) || child.gameObject.name.StartsWith(k_HoseTabVariantPartName))
            {
                if (head == null)
                {
                    head = child;
                    HeadBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
                else
                {
                    tail = child;
                    TailBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
            }
        }

        if (activeMegaRope == null)
        {
            activeMegaRope = trans.gameObject.AddComponent<MegaRope>();
        }

        activeMegaRope.type = MegaRopeType.Hose_Tab;
        activeMegaRope.head = head;
        activeMegaRope.tail = tail;
        activeMegaRope.layer = new LayerMask();
        activeMegaRope.layer.value = 1 << LayerMask.NameToLayer("Default");
        activeMegaRope.boxsize = 1.0f;
        activeMegaRope.fixedends = true; // does not allow physics to affect overall orientation
        activeMegaRope.radius = 2.0f;

        activeMegaRope.timeStep = 0.01f;
        activeMegaRope.timeScale = 10.0f;
        activeMegaRope.gravity = new Vector3(0, 0, 0);

        activeMegaRope.Mass = 0.003f;
        activeMegaRope.spring = 1.0f;
        activeMegaRope.damp = 1.0f;
        activeMegaRope.DoCollide = false;
        activeMegaRope.SelfCollide = false;
        activeMegaRope.IsForStudio = true;
        activeMegaRope.solverType = MegaRopeSolverType.Verlet;
        activeMegaRope.DisplayDebug = true;
        activeMegaRope.bounce = 1.0f;

        activeMegaRope.torqueSpringK = 1.0f; // for hose model
        activeMegaRope.torqueSpringK2 = 2.0f; // for hose model
        activeMegaRope.torqueSpringMax = 1.0f;

        activeMegaRope.InitForStudio();
        activeMegaRope.enabled = true;
    }

    /// <summary>
    /// Unlike the other routines, the rope component is looked up after the end scan; the result is
    /// the same because the scan does not touch components. This type uses the lightest masses
    /// (0.001) and a stiffer spring (10).
    /// </summary>
    private void ActivateHose_2mm_Tab()
    {
        if (ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName) == false)
        {
            ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
        }

        ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;

        Transform head = null;
        Transform tail = null;

        Transform trans = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;
        for (int i = 0; i < trans.childCount; i++)
        {
            Transform child = trans.GetChild(i);
            if (child.gameObject.name.StartsWith(k_Hose2mmTabPartName))
            {
                if (head == null)
                {
                    head = child;
                    HeadBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
                else
                {
                    tail = child;
                    TailBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
            }
        }

        activeMegaRope = trans.GetComponent<MegaRope>();

        if (activeMegaRope == null)
        {
            activeMegaRope = trans.gameObject.AddComponent<MegaRope>();
        }

        activeMegaRope.type = MegaRopeType.Hose_2mm_Tab;
        activeMegaRope.head = head;
        activeMegaRope.tail = tail;
        activeMegaRope.layer = new LayerMask();
        activeMegaRope.layer.value = 1 << LayerMask.NameToLayer("Default");
        activeMegaRope.boxsize = 1.0f;
        activeMegaRope.fixedends = true; // does not allow physics to affect overall orientation
        activeMegaRope.radius = 2.5f;

        activeMegaRope.timeStep = 0.01f;
        activeMegaRope.timeScale = 10.0f;
        activeMegaRope.gravity = new Vector3(0, 0, 0);

        activeMegaRope.Mass = 0.001f;
        activeMegaRope.spring = 10.0f;
        activeMegaRope.damp = 1.0f;
        activeMegaRope.DoCollide = false;
        activeMegaRope.SelfCollide = false;
        activeMegaRope.IsForStudio = true;
        activeMegaRope.solverType = MegaRopeSolverType.Verlet;
        activeMegaRope.DisplayDebug = true;
        activeMegaRope.bounce = 1.0f;

        activeMegaRope.torqueSpringK = 1.0f; // for hose model
        activeMegaRope.torqueSpringK2 = 2.0f; // for hose model
        activeMegaRope.torqueSpringMax = 2.0f;

        activeMegaRope.InitForStudio();
        activeMegaRope.enabled = true;
    }

    /// <summary>
    /// Soft axle uses an inner radius, strong bending stiffness (torqueSpringK 15) and a tube
    /// mesher with 16 sides, and recomputes the time step from the rope length after
    /// initialisation.
    /// </summary>
    private void ActivateSoftAxle()
    {
        if (ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName) == false)
        {
            ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
        }

        ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;

        Transform trans = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;
        activeMegaRope = trans.GetComponent<MegaRope>();

        Transform head = null;
        Transform tail = null;

        for (int i = 0; i < trans.childCount; i++)
        {
            Transform child = trans.GetChild(i);
            if (child.gameObject.name.StartsWith(k_AxleTipPartName))
            {
                if (head == null)
                {
                    head = child;
                    HeadBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
                else
                {
                    tail = child;
                    TailBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
            }
        }

        if (activeMegaRope == null)
        {
            activeMegaRope = trans.gameObject.AddComponent<MegaRope>();
        }

        activeMegaRope.type = MegaRopeType.SoftAxle;
        activeMegaRope.head = head;
        activeMegaRope.tail = tail;
        activeMegaRope.layer = new LayerMask();
        activeMegaRope.layer.value = 1 << LayerMask.NameToLayer("Default");
        activeMegaRope.boxsize = 1.0f;
        activeMegaRope.fixedends = true; // does not allow physics to affect overall orientation
        activeMegaRope.radius = 4.0f;
        activeMegaRope.innerRadius = 2.0f;
        // This 0.1 is the time step InitForStudio sees; it is replaced right after that call.
        activeMegaRope.timeStep = 0.1f;
        activeMegaRope.timeScale = 10.0f;
        activeMegaRope.gravity = new Vector3(0, 0, 0);

        activeMegaRope.Mass = 0.01f;
        activeMegaRope.spring = 4.0f;
        activeMegaRope.damp = 1.0f;
        activeMegaRope.DoCollide = false;
        activeMegaRope.SelfCollide = false;
        activeMegaRope.IsForStudio = true;
        activeMegaRope.solverType = MegaRopeSolverType.Verlet;
        activeMegaRope.DisplayDebug = true;
        activeMegaRope.bounce = 1.0f;
        activeMegaRope.torqueSpringK = 15.0f; // for hose model
        activeMegaRope.torqueSpringK2 = 1.25f; // for hose model
        activeMegaRope.torqueSpringMax = 2.0f;

        activeMegaRope.softAxleMesher.sides = 16;
        activeMegaRope.softAxleMesher.SegsPerUnit = 0.5f;

        activeMegaRope.InitForStudio();
        // Time step grows with rope length and is capped at 0.05. It is set after InitForStudio,
        // so the length read is the one present after initialisation. Example: length 100 gives
        // 0.01*100/50 = 0.02; length 400 gives 0.08, capped to 0.05.
        activeMegaRope.timeStep = Mathf.Min(0.01f * activeMegaRope.RopeLength / 50f, 0.05f);
        activeMegaRope.enabled = true;
    }

    /// <summary>
    /// String setup uses the Rope type, a thin radius of 1.5, self-collision on and weak torque
    /// springs, so it bends easily.
    /// </summary>
    private void ActivateString()
    {
        if (ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName) == false)
        {
            ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
        }

        ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;
        Transform trans = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;

        activeMegaRope = trans.GetComponent<MegaRope>();

        Transform head = null;
        Transform tail = null;

        for (int i = 0; i < trans.childCount; i++)
        {
            Transform child = trans.GetChild(i);
            if (child.gameObject.name.StartsWith(k_StringTipPartName))
            {
                if (head == null)
                {
                    head = child;
                    HeadBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
                else
                {
                    tail = child;
                    TailBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
            }
        }

        if (activeMegaRope == null)
        {
            activeMegaRope = trans.gameObject.AddComponent<MegaRope>();
        }

        activeMegaRope.type = MegaRopeType.Rope;
        activeMegaRope.head = head;
        activeMegaRope.tail = tail;
        activeMegaRope.layer = new LayerMask();
        activeMegaRope.layer.value = 1 << LayerMask.NameToLayer("Default");
        activeMegaRope.boxsize = 1.0f;
        activeMegaRope.fixedends = true; // does not allow physics to affect overall orientation
        activeMegaRope.radius = 1.5f;

        activeMegaRope.timeStep = 0.01f;
        activeMegaRope.timeScale = 10.0f;
        activeMegaRope.gravity = new Vector3(0, 0, 0);

        activeMegaRope.Mass = 0.01f;
        activeMegaRope.spring = 1.0f;
        activeMegaRope.damp = 1.0f;
        activeMegaRope.DoCollide = false;
        activeMegaRope.SelfCollide = true;
        activeMegaRope.IsForStudio = true;
        activeMegaRope.solverType = MegaRopeSolverType.Verlet;
        activeMegaRope.DisplayDebug = true;
        activeMegaRope.bounce = 1.0f;
        activeMegaRope.torqueSpringK = 0.1f; // for hose model
        activeMegaRope.torqueSpringK2 = 0.25f; // for hose model
        activeMegaRope.torqueSpringMax = 0.25f;

        activeMegaRope.InitForStudio();
        activeMegaRope.enabled = true;
    }

    /// <summary>
    /// Same shape as ActivateSoftAxle, with a Hose_3mm rope type, spring 2.0, torqueSpringK 20 and
    /// the 3 mm hose mesher.
    /// </summary>
    private void ActivateHose_3mm()
    {
        if (ActiveFlexibleBrick.PartName.Equals(ActiveFlexibleBrick.Model.FileName) == false)
        {
            ActiveFlexibleBrick.PartName = ActiveFlexibleBrick.Model.FileName;
        }

        ActiveFlexibleBrick.Model.IsUsingSubBrickControl = true;
        Transform trans = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;
        activeMegaRope = trans.GetComponent<MegaRope>();

        Transform head = null;
        Transform tail = null;

        for (int i = 0; i < trans.childCount; i++)
        {
            Transform child = trans.GetChild(i);
            if (child.gameObject.name.StartsWith(k_Hose3mmTipPartName))
            {
                if (head == null)
                {
                    head = child;
                    HeadBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
                else
                {
                    tail = child;
                    TailBrick = child.GetComponent<DrawableElement>().LDrawPart;
                }
            }
        }

        if (activeMegaRope == null)
        {
            activeMegaRope = trans.gameObject.AddComponent<MegaRope>();
        }

        activeMegaRope.type = MegaRopeType.Hose_3mm;
        activeMegaRope.head = head;
        activeMegaRope.tail = tail;
        activeMegaRope.layer = new LayerMask();
        activeMegaRope.layer.value = 1 << LayerMask.NameToLayer("Default");
        activeMegaRope.boxsize = 1.0f;
        activeMegaRope.fixedends = true; // does not allow physics to affect overall orientation
        activeMegaRope.radius = 4.0f;
        activeMegaRope.innerRadius = 2.0f;
        activeMegaRope.timeStep = 0.1f;
        activeMegaRope.timeScale = 10.0f;
        activeMegaRope.gravity = new Vector3(0, 0, 0);

        activeMegaRope.Mass = 0.01f;
        activeMegaRope.spring = 2.0f;
        activeMegaRope.damp = 1.0f;
        activeMegaRope.DoCollide = false;
        activeMegaRope.SelfCollide = false;
        activeMegaRope.IsForStudio = true;
        activeMegaRope.solverType = MegaRopeSolverType.Verlet;
        activeMegaRope.DisplayDebug = true;
        activeMegaRope.bounce = 1.0f;
        activeMegaRope.torqueSpringK = 20.0f; // for hose model
        activeMegaRope.torqueSpringK2 = 1.25f; // for hose model
        activeMegaRope.torqueSpringMax = 2.0f;

        activeMegaRope.hose3mmMesher.sides = 16;
        activeMegaRope.hose3mmMesher.SegsPerUnit = 0.5f;

        activeMegaRope.InitForStudio();
        // Same length-based step as the soft axle: 0.01*length/50, at most 0.05.
        activeMegaRope.timeStep = Mathf.Min(0.01f * activeMegaRope.RopeLength / 50f, 0.05f);
        activeMegaRope.enabled = true;
    }


    #endregion Flexible brick Activation

    #region Flexible brick Deactivation
    /// <summary>
    /// Deactivates the active brick by disabling MegaRope component,
    /// and hiding appropriate objects.
    /// <remarks>
    /// A lot of commonality can be factored 
    /// out between this code and similar code in the Activate* routines.
    /// At the moment, the wasted CPU cycles are minimal and the 
    /// implementation is quite clear.
    /// </remarks>
    /// </summary>
    public void DeactiveFlexibleBrick()
    {
        // Returns at once when nothing is active; this also stops the tool-mode handler and the
        // selection callback from repeating work once the part has been cleared below.
        if (ActiveFlexibleBrick == null)
        {
            return;
        }

        if (DraggingMass != null)
        {
            // Going through the property clears the target-position flag on the dragged mass
            // before dropping it.
            DraggingMass = null;
        }

        SelectionManager.Instance.IsOnDraggingBrick = false;
        SelectionManager.Instance.DraggingBrick = null;

        // Called before anything is reset, so listeners can still read ActiveFlexibleBrick and
        // activeMegaRope.
        if (onPreDeactivate != null)
        {
            onPreDeactivate.Invoke();
        }

        Time.fixedDeltaTime = 0.05f;
        ActiveFlexibleBrick.Model.IsUsingSubBrickControl = false;

        // The rope is disabled rather than removed, so a later activation of the same part finds
        // it again with GetComponent.
        Transform trans = GameWorld.Current.LDrawPartToDrawableElementDic[ActiveFlexibleBrick].transform;
        activeMegaRope = trans.GetComponent<MegaRope>();
        if (activeMegaRope != null)
        {
            activeMegaRope.enabled = false;
        }

        ActiveFlexibleBrick.Model.notifyModified();
        // A local copy is kept because the property is nulled next, yet the collaboration call at
        // the end still needs the part.
        LDrawPart tempPartForCollaboration = ActiveFlexibleBrick;
        // Cleared before the tool mode is set to Select, so if the tool-mode handler runs from
        // that assignment, it hits the null check at the top and returns.
        ActiveFlexibleBrick = null;

        activeMegaRope = null;

        EventDelegate.Remove(SelectionManager.Instance.onCleared, new EventDelegate.Callback(DeactiveFlexibleBrick));

        if (onDeactivate != null)
        {
            onDeactivate.Invoke();
        }

        _preferences.BelleMexConfig.ToolMode = ToolModeT.Select;

        // The backend is told about the end of the edit only when the collaboration target is the
        // currently loaded file.
        if (CollaborationManager.current.TargetFile == LoadedFileService.Instance.LoadedFile)
        {
            CollaborationManager.current.EndEditFlexibleElement(tempPartForCollaboration); // inform Backend
        }
    }

    #endregion Flexible brick Deactivation
    /// <summary>
    /// Builds candidate connection points for the dragged mass from the selected sub-brick. It
    /// takes every connectivity that is neither Hose nor Pair, then stud and hole matrix items
    /// whose OccupiedArea is 4, in that order. For an end mass the whole list is returned; for an
    /// inner mass only one entry is kept, picked by the mass's index in the rope. Reads
    /// activeMegaRope, so a part must be active.
    /// </summary>
    public List<IConnectivity> GetConnectivityListForDraggingMass()
    {
        List<IConnectivity> tempList = new List<IConnectivity>();
        foreach (IConnectivity connectivity in SelectionManager.Instance.SelectingSubBrick.ConnectivityList)
        {
            if (connectivity.ConnectivityType != ConnectivityType.Hose && connectivity.ConnectivityType != ConnectivityType.Pair)
            {
                tempList.Add(connectivity); // I am mixing some stud and hole.
            }
        }

        foreach (MatrixItem item in SelectionManager.Instance.SelectingSubBrick.StudMatrixItemList)
        {
            if (item.OccupiedArea == 4)
            {
                tempList.Add(item);
            }
        }

        foreach (MatrixItem item in SelectionManager.Instance.SelectingSubBrick.HoleMatrixItemList)
        {
            if (item.OccupiedArea == 4)
            {
                tempList.Add(item);
            }
        }

        if (DraggingMass != activeMegaRope.massForHead &&
            DraggingMass != activeMegaRope.massForTail)
        {
            // Maps a rope mass to an entry one position earlier in the collected list. Example: a
            // mass at index 3 in masses selects tempList[2].
            int indexForDraggingMass = activeMegaRope.masses.IndexOf(DraggingMass) - 1;
            IConnectivity tempConnectivity = tempList[indexForDraggingMass];
            tempList.Clear();
            tempList.Add(tempConnectivity);
        }

        return tempList;
    }

    #region Others for mouse interaction

    // this function is done in FlexibleBrickManager.
    public bool IsEndNode(LDrawPart part)
    {
        // False whenever no part is active, even if the part matches a stale HeadBrick or
        // TailBrick.
        return (ActiveFlexibleBrick != null) && ((part == HeadBrick) || (part == TailBrick));
    }

    //this function is call in selection mangaer.

    public MegaRopeMass getMegaRopeMass(LDrawPart part, Vector3 position)
    {
        // Clicking a head or tail part returns that end's mass directly and marks the drag as an
        // end drag. Any other part falls through to the nearest-mass search.
        if (activeMegaRope.head != null &&
            part == activeMegaRope.head.GetComponent<DrawableElement>().LDrawPart)
        {
            IsDraggingMassAEndNode = true;
            return activeMegaRope.massForHead;
        }

        if (activeMegaRope.tail != null &&
            part == activeMegaRope.tail.GetComponent<DrawableElement>().LDrawPart)
        {
            IsDraggingMassAEndNode = true;
            return activeMegaRope.massForTail;
        }

        IsDraggingMassAEndNode = false;
        float distance = float.MaxValue;
        float tempDistance;
        MegaRopeMass result = null;
        // Finds the mass closest to the given position. The massIndex == 0 test makes the first
        // mass the starting answer, and the strict < keeps the earlier mass on ties. Example:
        // masses at distances 5, 2 and 2 select the second one. Returns null when the rope has no
        // masses.
        for (int massIndex = 0; massIndex < activeMegaRope.masses.Count; massIndex++)
        {
            tempDistance = (activeMegaRope.masses[massIndex].pos - position).magnitude;
            if (massIndex == 0 || tempDistance < distance)
            {
                distance = tempDistance;
                result = activeMegaRope.masses[massIndex];
                // The nearest mass can still be an end mass, so the end flag is recomputed for
                // each new closest candidate.
                if (result == activeMegaRope.massForHead ||
                    result == activeMegaRope.massForTail)
                {
                    IsDraggingMassAEndNode = true;
                }
                else
                {
                    IsDraggingMassAEndNode = false;
                }
            }
        }

        return result;
    }    

    /// <summary>
    /// Only clears the flag; the mass keeps its current position and targetPos value.
    /// </summary>
    public void removeForceToFlexibleMass()
    {
        if (DraggingMass != null)
        {
            DraggingMass.isActiveTargetPos = false;
        }
    }

    /// <summary>
    /// Sets only the target and leaves pos unchanged, unlike translateAFlexibleMass. Requires
    /// DraggingMass to be set.
    /// </summary>
    public void forceAFlexibleMass(Vector3 newPos)
    {
        DraggingMass.targetPos = newPos;
        DraggingMass.isActiveTargetPos = true;
    }

    //this function force the mass to change its position; there is no animation.
    public void translateAFlexibleMass(Vector3 newPos)
    {
        // Position and target are set to the same point, so the mass is placed at newPos at once
        // and held there. Requires DraggingMass to be set.
        DraggingMass.pos = newPos;
        DraggingMass.targetPos = newPos;
        DraggingMass.isActiveTargetPos = true;
    }
    #endregion Others for flexible tool

    /// <summary>
    /// Only for 3 mm hoses that have control points: rebuilds the connectivity of the third
    /// sub-primitive in the model's first step. The old list is replaced with one Axle per control
    /// point, each 5 units long, placed at its point. Each axle's local down axis is turned toward
    /// the next point; the last one points along the direction from the previous point. Parts of
    /// any other type are left unchanged.
    /// </summary>
    public void generateConnectivityForFlexibleBrick(LDrawPart part)
    {
        LDrawModel model = part.Model;
        if(model.PartInfo != null && model.PartInfo.flexiblePartType == FlexiblePartType.Hose_3mm && model.ControlPointPositionForFlexiblePart != null)
        {
            LDrawPart middlePartTochangeConnectivity = model.Steps[0].SubPrimitives[2] as LDrawPart;
            float halfStudLength = 5.0f;
            if (middlePartTochangeConnectivity != null)
            {               
                middlePartTochangeConnectivity.ConnectivityList = new List<IConnectivity>();                

                Axle hoseInstance;
                for (int i = 0; i < model.ControlPointPositionForFlexiblePart.Count; i++)
                {
                    // Created through the DI container so that the Axle's own injected
                    // dependencies are supplied.
                    hoseInstance = _container.Instantiate<Axle>();
                    hoseInstance.AxleType = AxleType.HoseStudL;
                    hoseInstance.length = halfStudLength;
                    hoseInstance.ParentTransformable = middlePartTochangeConnectivity;
                    hoseInstance.OriginalParentTransformable = middlePartTochangeConnectivity;
                    if(i == model.ControlPointPositionForFlexiblePart.Count - 1)
                    {
                        // Last point: the direction comes from the previous point. Example: with
                        // points (0,0,0), (0,10,0), (0,20,0), the last axle points along (0,10,0),
                        // the same as the others, so the hose end keeps its direction.
                        hoseInstance.TransformMatrix = Matrix4x4.TRS(model.ControlPointPositionForFlexiblePart[i], Quaternion.FromToRotation(Vector3.down, model.ControlPointPositionForFlexiblePart[i] - model.ControlPointPositionForFlexiblePart[i-1]), Vector3.one);
                    }
                    else
                    {
                        hoseInstance.TransformMatrix = Matrix4x4.TRS(model.ControlPointPositionForFlexiblePart[i], Quaternion.FromToRotation(Vector3.down, model.ControlPointPositionForFlexiblePart[i + 1] - model.ControlPointPositionForFlexiblePart[i]), Vector3.one);
                    }                    
                    middlePartTochangeConnectivity.ConnectivityList.Add( hoseInstance );
                }
            }
        }
    }
    #endregion Operations

    /// <summary>
    /// Called by the container; it also sets the static Instance.
    /// </summary>
    [Inject]
    public FlexibleBrickManager(Preferences preferences, ILoadedFileService loadedFileService, DiContainer container)
    {
        _preferences = preferences;
        _loadedFileService = loadedFileService;
        _container = container;
        Instance = this;
    }

    public void Initialize()
    {
        // Leaving FlexibleElementTool for any other mode ends the current edit; switching into
        // that mode is ignored.
        _preferences.BelleMexConfig.onChangedToolMode += ()=>{if (_preferences.BelleMexConfig.ToolMode != ToolModeT.FlexibleElementTool) DeactiveFlexibleBrick();};
    }

    private static object syncRoot = new object();
}

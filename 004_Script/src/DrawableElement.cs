/*
 * Renders one LDraw part as a Unity object and tracks its trigger overlaps with other parts. draw
 * picks face, colored-face and edge materials from static per-color caches, assigns the part's
 * meshes, and builds mesh colliders and budgeted box colliders. It also spawns child
 * DrawableElements for sub-models and divided pieces through drawSubPart. The part's events
 * (color, hide, transform, selection, model and mesh changes) drive later updates, and
 * UpdateEnableState walks the child map to enable or dim whole subtrees. Trigger callbacks feed a
 * per-element CollisionCountTable that is mirrored between peers; HandleCollisionState turns its
 * counts into Collision or ExitCollision, and the repaint is deferred to LateUpdate, where preview
 * mode paints collisions as enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Script.Physics;
using Script.Supports.Utils;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using Studio.Connectivity;

public partial class DrawableElement : MonoBehaviour
{
    /// <summary>
    /// Tag set on the child objects that carry rotated box colliders; TryGetColliderDrawableElement
    /// uses it to climb one extra level to reach the owning element.
    /// </summary>
    public const string OrientedColliderTag = "OrientedCollider";
    
    /// <summary>
    /// Prefab loaded once from Resources by drawSubPart and reused for every sub-part object.
    /// </summary>
    private static GameObject partPrefab = null;
    private static bool s_isPreviewMode = false;

    /// <summary>
    /// Global switch shared by all elements: while it is on, UpdatePartColorRecursively stops
    /// writing State, and LateUpdate paints Collision as Enable.
    /// </summary>
    public static bool IsPreviewMode {
        get{
            return s_isPreviewMode;
        }
        set{
            // Returning on an unchanged value avoids repainting every part of the world for an
            // assignment that changes nothing.
            if( s_isPreviewMode == value )
            {
                return;
            }
            
            s_isPreviewMode = value;
            
            // Repaints every part in the current world with its own color and no collision tint;
            // UpdateWOCollisionEffect substitutes the parent color for sub-parts that inherit it.
            foreach (var pair in GameWorld.Current.LDrawPartToDrawableElementDic)
            {
                var de = pair.Value;
                var lp = pair.Key;
                var color = lp.ColorCode;
                de.UpdateWOCollisionEffect(color);
            }

            // Leaving preview mode re-evaluates the elements still flagged as colliding, so their
            // tint comes back where the overlap persists.
            if( !s_isPreviewMode )
            {
                UpdateCollisionStateGlobal();
            }
        }
    }

    /// <summary>
    /// When false, Disable and Collision leave the current materials in place, and
    /// UpdatePartColorRecursively skips recursing into children.
    /// </summary>
    public static bool IsCollisionColorChange { get; set; } = true;
    /// <summary>
    /// Every live element: Awake adds it, OnDestroy removes it, and UpdateCollisionStateGlobal
    /// walks the list.
    /// </summary>
    static List<DrawableElement> s_DrawableElementList = new List<DrawableElement>();
    
    public static void UpdateCollisionStateGlobal()
    {
        // Only elements whose last HandleCollisionState found an overlap are revisited. For
        // example, after the collision check preference is turned off, each of them moves to
        // ExitCollision and repaints.
        foreach( DrawableElement drawableElement in s_DrawableElementList )
        {
            if( drawableElement._receiveCollisionUpdate )
            {
                drawableElement.HandleCollisionState();
            }
        }
    }
    
    /// <summary>
    /// Child elements created by drawSubPart, keyed by the sub-part they draw. Enable state, layer,
    /// colliders and colors propagate through this map, and OnModelModified destroys entries whose
    /// part has left the model.
    /// </summary>
    public Dictionary<LDrawPart, DrawableElement> subPartToDEMap = new Dictionary<LDrawPart, DrawableElement>();
    DrawableElementStateT _state;
    public DrawableElementStateT State {
        get
        {
            return _state;
        }
        set
        {
            _state = value;
        }
    }

    Renderer[] m_ChildRenderers;

    /// <summary>
    /// Looked up lazily and kept; OnModelModified resets the cache because it adds and destroys
    /// child objects.
    /// </summary>
    public Renderer[] ChildRenderers
    {
        get
        {
            if( m_ChildRenderers == null )
            {
                m_ChildRenderers = GetComponentsInChildren<Renderer>();
            }

            return m_ChildRenderers;
        }
    }
    [SerializeField] MeshRenderer _faceMeshRenderer;
    [SerializeField] MeshRenderer _faceLowMeshRenderer; 
    [SerializeField] MeshRenderer _edgeMeshRenderer; 
    [SerializeField] MeshRenderer _coloredFaceMeshRenderer; 
    [SerializeField] MeshRenderer _coloredFaceLowMeshRenderer; 
    [SerializeField] MeshFilter _faceMeshFilter; 
    [SerializeField] MeshFilter _faceLowMeshFilter; 
    [SerializeField] MeshFilter _edgeMeshFilter; 
    [SerializeField] MeshFilter _coloredFaceMeshFilter; 
    [SerializeField] MeshFilter _coloredFaceLowMeshFilter;
    /// <summary>
    /// Set in draw from addRigidBody; when false, trigger callbacks on this element are ignored
    /// entirely.
    /// </summary>
    private bool HavingRigidBody = true;

    public MeshRenderer FaceMeshRenderer
    {
        get
        {
            return _faceMeshRenderer;
        }
    }
    
    public MeshRenderer FaceLowMeshRenderer
    {
        get
        {
            return _faceLowMeshRenderer;
        }
    }

    private LDrawModel model;
    /// <summary>
    /// True for elements drawn as pieces of a parent part. Their collisions are counted on
    /// _parentElement instead, and they skip their own queued color updates.
    /// </summary>
    private bool _isDividedPart;
    private DrawableElement _parentElement;

    private Transform _transform;


    /// <summary>
    /// Caches the component's transform on first use.
    /// </summary>
    Transform Transform
    {
        get
        {
            if(_transform == null)
            {
                _transform = transform;
            }
            
            return _transform;
        }
    }

    private Mesh meshForFace = null;
    private Mesh meshForColoredFace;

    Mesh meshForEdge = null;

    private GameObject colliderGO;
    public MeshCollider meshCollider;
    /// <summary>
    /// Second collider that draw adds only when the part has both a face mesh and a colored-face
    /// mesh; it is null otherwise.
    /// </summary>
    public MeshCollider meshCollider2;

    public ReflectionProbe mReflectionProbe;

    public int ColorCodeForStabilityTest
    {
        get;
        set;
    }

    /// <summary>
    /// Frame number of the last draw or model rebuild.
    /// </summary>
    public int createdFrame = 0;
    
    /// <summary>
    /// Running total of box collider definitions read in draw. It is counted before the budget
    /// check, so boxes the budget refuses are included.
    /// </summary>
    public static int numOfCollider = 0;
    
    /// <summary>
    /// True while the last HandleCollisionState saw at least one overlap; ClearCollision resets it.
    /// </summary>
    private bool _receiveCollisionUpdate;
    /// <summary>
    /// Created on the first registered collision. It stays null for elements that never overlapped,
    /// which the clear and exit paths check for.
    /// </summary>
    private CollisionCountTable _collisionCountTable;
    /// <summary>
    /// Cached in Awake; peers use it as the key for this element in their own count tables.
    /// </summary>
    private int _instanceId;
    private Material _cachedFaceMaterial;
    /// <summary>
    /// A value of -1 marks that no face material is cached yet. Together with _cachedFaceMaterial
    /// it forms a one-entry cache in GetMaterialForFace.
    /// </summary>
    private int _cachedFaceMaterialColorCode = -1;
    /// <summary>
    /// Set by HandleUpdatePartColorByState and consumed once in LateUpdate, so several state
    /// changes in one frame cause a single repaint.
    /// </summary>
    private bool _needsToUpdatePartColor;
    /// <summary>
    /// Request flag for HandleRenderProve_CO; repeated requests within a frame collapse into one
    /// probe render.
    /// </summary>
    private bool mIsNeedRednerProbe = false;
    /// <summary>
    /// Ensures the reflection probe is placed under the face mesh only once per element.
    /// </summary>
    private bool _hasSetProbePosition = false;

    static Material s_MaterialString = null;
    static Material s_MaterialColoredFace = null;
    static Material s_MaterialEdge = null;
    static Material s_MaterialEdgeForBlack = null;
    static Material s_DisabledEdgeMaterial = null;
    static Material s_MaterialTransparentEdge = null;
    static Material s_MaterialDisable = null;
    static Material s_MaterialColoredVertex = null;

    /// <summary>
    /// Unlike the other shared materials, each read returns a fresh copy of the loaded asset;
    /// getMaterialForFlexibleString relies on that to color each code separately.
    /// </summary>
    static public Material MaterialForString
    {
        get
        {
            if( s_MaterialString == null )
            {
                s_MaterialString = Resources.Load<Material>( "Materials/MaterialForFlexibleString" );
            }
            return Material.Instantiate( s_MaterialString );
        }
    }

    /// <summary>
    /// One shared instance for all callers, so assigning its color would affect every element that
    /// uses it.
    /// </summary>
    static public Material MaterialForColoredFace
    {
        get
        {
            if( s_MaterialColoredFace == null )
            {
                s_MaterialColoredFace = Material.Instantiate( Resources.Load<Material>( "Materials/MaterialForColoredVertex" ) );
            }
            return s_MaterialColoredFace;
        }
    }

    /// <summary>
    /// Shared edge material, copied from the asset once and tinted with the library's default edge
    /// color.
    /// </summary>
    static public Material EdgeMaterial
    {
        get
        {
            if( s_MaterialEdge == null )
            {
                s_MaterialEdge = Material.Instantiate( Resources.Load<Material>( "Materials/MaterialForEdge" ) );
                s_MaterialEdge.color = ColorLibrary.Instance.DefaultEdgeColor;
            }
            return s_MaterialEdge;
        }
    }
    
    /// <summary>
    /// Same asset as EdgeMaterial but a separate instance with its own tint; getMaterialForEdge
    /// picks it for color code 0.
    /// </summary>
    static public Material EdgeMaterialForBlack
    {
        get
        {
            if( s_MaterialEdgeForBlack == null )
            {
                s_MaterialEdgeForBlack = Material.Instantiate( Resources.Load<Material>( "Materials/MaterialForEdge" ) );
                s_MaterialEdgeForBlack.color = ColorLibrary.Instance.DefaultEdgeColorForBlack;
            }
            return s_MaterialEdgeForBlack;
        }
    }

    /// <summary>
    /// Edge material that UpdatePartColorRecursively uses for Disable and Collision when
    /// IsCollisionColorChange is on.
    /// </summary>
    static Material DisabledEdgeMaterial
    {
        get
        {
            if( s_DisabledEdgeMaterial == null )
            {
                s_DisabledEdgeMaterial = Material.Instantiate( Resources.Load<Material>( "Materials/MaterialForDisableEdge" ) );
                s_DisabledEdgeMaterial.color = ColorLibrary.Instance.DefaultDisableEdgeColor;
            }
            return s_DisabledEdgeMaterial;
        }
    }

    static public Material TransparentEdgeMaterial
    {
        get
        {
            if( s_MaterialTransparentEdge == null )
            {
                s_MaterialTransparentEdge = Material.Instantiate( Resources.Load<Material>( "Materials/MaterialForTransparentEdge" ) );
                s_MaterialTransparentEdge.color = ColorLibrary.Instance.DefaultTransparentEdgeColor;
            }
            return s_MaterialTransparentEdge;
        }
    }

    /// <summary>
    /// Face material for Disable and Collision. It is a separate instance of the same asset that
    /// MilkyMaterial and TransparentMaterial load.
    /// </summary>
    static Material DefaultDisableMaterial
    {
        get
        {
            if( s_MaterialDisable == null )
            {
                s_MaterialDisable = Material.Instantiate( Resources.Load<Material>( "Materials/MaterialForTransparent" ) );
                s_MaterialDisable.color = ColorLibrary.Instance.DefaultDisableColor;
            }
            return s_MaterialDisable;
        }
    }
    
    /// <summary>
    /// Same asset as MaterialForColoredFace but a distinct cached instance; this is the one
    /// getMaterialForColoredFace hands out.
    /// </summary>
    static Material DefaultColoredVertexMaterial
    {
        get
        {
            if( s_MaterialColoredVertex == null )
            {
                s_MaterialColoredVertex = Material.Instantiate( Resources.Load<Material>( "Materials/MaterialForColoredVertex" ) );
            }
            return s_MaterialColoredVertex;
        }
    }
    /// <summary>
    /// Per-color caches of face materials: materialMap for full quality, the render-texture map for
    /// lower quality and off-world drawing, and one for generated strings. ClearCachedMaterials
    /// empties all three.
    /// </summary>
    static Dictionary<int, Material> materialMap = new Dictionary<int, Material>();
    static Dictionary<int, Material> extraMaterialMapForRenderTexture = new Dictionary<int, Material>();
    static Dictionary<int, Material> materialMapForFlexibleString = new Dictionary<int, Material>();
    
    /// <summary>
    /// Returns the cached full-quality material for a color, creating it from the color's category
    /// on first use. The switch runs even on a cache hit, because each case also enables or
    /// disables this element's reflection probe; only categories 2 and 4 turn it on.
    /// </summary>
    public Material GetMaterialForColorCode(int colorCode)
    {
        Material material = null;
        bool isNew = false;
        // On a miss, isNew marks the material to be tinted and stored after the switch has picked
        // a template.
        if (!materialMap.TryGetValue(colorCode, out material)) 
        {
            material = null;
            isNew = true;
        }

        StudioColor colorInfo = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        if( colorInfo != null )
        {
            switch (colorInfo.CategoryIndex)
            {
                /*
                 * Colors             
                 * -----------------------
                 * Solid               - 0
                 * Transparent         - 1
                 * Momentary           - 2
                 * Pearl               - 3
                 * Metallic            - 4
                 * Milky (Transparent) - 5
                 * Glitter             - 6
                 * Speckle             - 7
                 * Rubber              - 8
                 * Satin               - 9
                 */
                case 0:
                    if( material == null )
                    {
                        material = SolidMaterial;
                    }
                    initReflectionProbe( false );
                    break;
                case 1:
                    if( material == null )
                    {
                        material = TransparentMaterial;
                    }
                    initReflectionProbe( false );
                    break;
                case 2:
                    if( material == null )
                    {
                        material = ChromeMaterial;
                    }
                    initReflectionProbe( true );
                    break;
                case 3:
                    if( material == null )
                    {
                        material = PearlMaterial;
                    }
                    initReflectionProbe( false );
                    break;
                case 4:
                    if( material == null )
                    {
                        material = MetallicMaterial;
                    }
                    initReflectionProbe( true );
                    break;
                case 5:
                    if( material == null )
                    {
                        material = MilkyMaterial;
                    }
                    initReflectionProbe( false );
                    break;
                case 6:
                    if( material == null )
                    {
                        material = GlitterMaterial;
                    }
                    initReflectionProbe( false );
                    break;
                case 7:
                    // Within category 7 the material depends on the code itself: 133 takes the
                    // gold speckle asset, 75 the copper one, and every other code takes silver.
                    if( colorCode == 133 )
                    {
                        if( material == null )
                        {
                            material = SpeckleMaterialGold;
                        }
                        initReflectionProbe( false );
                    }
                    else if( colorCode == 75 )
                    {
                        if( material == null )
                        {
                            material = SpeckleMaterialCopper;
                        }
                        initReflectionProbe( false );
                    }
                    else
                    {
                        if( material == null )
                        {
                            material = SpeckleMaterialSilver;
                        }
                        initReflectionProbe( false );
                    }
                    break;
                case 8:
                    if( material == null )
                    {
                        // Rubber colors with alpha below 1 take the translucent rubber asset. For
                        // example, alpha 0.5 selects RubberTransMaterial and alpha 1.0 selects
                        // RubberMaterial.
                        material = colorInfo.Alpha < 1.0f ? RubberTransMaterial : RubberMaterial;
                    }
                    initReflectionProbe( false );
                    break;
                case 9:
                    if( material == null )
                    {
                        material = SatinMaterial;
                    }
                    initReflectionProbe( false );
                    break;
            }
        }
        else
        {
            // Codes unknown to ColorLibrary fall back to the solid material.
            if( material == null )
            {
                material = SolidMaterial;
            }
            initReflectionProbe( false );
        }
        
        // Only a newly created material is tinted, so a cached one keeps the color it was given
        // when it was created.
        if (isNew)
        {
            material.color = ColorLibrary.Instance.GetColorForLDrawCode(colorCode);
            materialMap.Add(colorCode, material);
        }
        return material;
    }

    /// <summary>
    /// Static variant that never touches a reflection probe. On a miss it starts from the
    /// full-quality material if one exists, then stores it here as well, so both maps can hold the
    /// same instance.
    /// </summary>
    static public Material GetMaterialForRenderTexture(int colorCode)
    {
        Material material = null;
        bool isNew = false;
        if (!extraMaterialMapForRenderTexture.TryGetValue(colorCode, out material)) 
        {
            material = null;
            isNew = true;
            // Use the same materal with the preview mode.
            if (!materialMap.TryGetValue(colorCode, out material))
            {
                material = null;
            }
        }
        else
        {
            // A hit returns immediately, skipping the switch entirely.
            return material;
        }

        StudioColor colorInfo = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        if( colorInfo != null )
        {
            switch (colorInfo.CategoryIndex)
            {
                /*
                 * Colors             
                 * -----------------------
                 * Solid               - 0
                 * Transparent         - 1
                 * Momentary           - 2
                 * Pearl               - 3
                 * Metallic            - 4
                 * Milky (Transparent) - 5
                 * Glitter             - 6
                 * Speckle             - 7
                 * Rubber              - 8
                 * Satin               - 9
                 */
                case 0:
                    if( material == null )
                    {
                        material = SolidMaterial;
                    }
                    break;
                case 1:
                    if( material == null )
                    {
                        material = TransparentMaterial;
                    }
                    break;
                case 2:
                    // Categories 2 and 4 always take a new solid material here, replacing any
                    // material borrowed from materialMap; it is then tinted and cached once per
                    // code.
                    material = SolidMaterial;
                    break;
                case 3:
                    if( material == null )
                    {
                        material = PearlMaterial;
                    }
                    break;
                case 4:
                    material = SolidMaterial;
                    break;
                case 5:
                    if( material == null )
                    {
                        material = MilkyMaterial;
                    }
                    break;
                case 6:
                    if( material == null )
                    {
                        material = GlitterMaterial;
                    }
                    break;
                case 7:
                    if( colorCode == 133 )
                    {
                        if( material == null )
                        {
                            material = SpeckleMaterialGold;
                        }
                    }
                    else if( colorCode == 75 )
                    {
                        if( material == null )
                        {
                            material = SpeckleMaterialCopper;
                        }
                    }
                    else
                    {
                        if( material == null )
                        {
                            material = SpeckleMaterialSilver;
                        }
                    }
                    break;
                case 8:
                    if( material == null )
                    {
                        material = colorInfo.Alpha < 1.0f ? RubberTransMaterial : RubberMaterial;
                    }
                    break;
                case 9:
                    if( material == null )
                    {
                        material = SatinMaterial;
                    }
                    break;
            }
        }
        else
        {
            if( material == null )
            {
                material = SolidMaterial;
            }
        }
        
        if (isNew)
        {
            material.color = ColorLibrary.Instance.GetColorForLDrawCode(colorCode);
            extraMaterialMapForRenderTexture.Add(colorCode, material);
        }
        return material;
    }

    /// <summary>
    /// Each color code gets its own copy of the string material, tinted once and cached; later
    /// calls return the cached instance directly.
    /// </summary>
    static public Material getMaterialForFlexibleString(int colorCode)
    {
        Material material = null;
        bool isNew = false;
        if (!materialMapForFlexibleString.TryGetValue(colorCode, out material)) 
        {
            material = null;
            isNew = true;
        }
        else
        {
            return material;
        }

        if( material == null )
        {
            material = MaterialForString;
        }
        
        if (isNew)
        {
            material.color = ColorLibrary.Instance.GetColorForLDrawCode(colorCode);
            materialMapForFlexibleString.Add(colorCode, material);
        }
        return material;
    }
    
    /// <summary>
    /// Empties the three per-color maps so the next request builds fresh materials; materials
    /// already assigned to renderers are not touched here.
    /// </summary>
    static public void ClearCachedMaterials()
    {
        materialMap.Clear();
        extraMaterialMapForRenderTexture.Clear();
        materialMapForFlexibleString.Clear();
    }

    public Material getMaterialForColoredFace()
    {
        return DefaultColoredVertexMaterial;
    }

    /// <summary>
    /// Chooses an edge material by color category. Categories 0, 2, 3, 4, 7 and 8 use the normal
    /// edge tint, with the black variant for code 0, and categories 1, 5, 6 and 9 use the
    /// transparent edge. Unknown colors fall back to EdgeMaterial; any other category returns null.
    /// </summary>
    static public Material getMaterialForEdge(int colorCode)
    {
        Material material = null;
        
        StudioColor colorInfo = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        if( colorInfo != null )
        {
            switch (colorInfo.CategoryIndex)
            {
                    /*
                     * Colors             
                     * -----------------------
                     * Solid               - 0
                     * Transparent         - 1
                     * Momentary           - 2
                     * Pearl               - 3
                     * Metallic            - 4
                     * Milky (Transparent) - 5
                     * Glitter             - 6
                     * Speckle             - 7
                     * Rubber              - 8
                     * Satin               - 9
                     */
                case 0:
                case 2:
                case 3:
                case 4:
                case 7:
                case 8:
                    if(colorCode == 0) {
                        material = EdgeMaterialForBlack;
                    } else {
                        material = EdgeMaterial;
                    }
                    break;
                case 1:
                case 5:
                case 6:
                case 9:
                    material = TransparentEdgeMaterial;
                    break;
            }
        }
        else
        {
            if( material == null )
            {
                material = EdgeMaterial;
            }
        }

        return material;
    }

    
    /// <summary>
    /// The instance id is cached here, before any collision can be registered, because peers key
    /// their tables on it.
    /// </summary>
    void Awake()
    {
        _instanceId = this.GetInstanceID();
        s_DrawableElementList.Add( this );
    }

    /// <summary>
    /// Each of these template properties loads the asset and returns a new instance on every read,
    /// so callers cache the result in the per-color maps.
    /// </summary>
    static public Material SolidMaterial
    {
        get{
            return Instantiate( Resources.Load("Materials/MaterialForSolid") ) as Material;
        }
    }

    static public Material ChromeMaterial
    {
        get{
            return Instantiate( Resources.Load("Materials/MaterialForChrome") ) as Material;
        }
    }

    static public Material TransparentMaterial
    {
        get{
            return Instantiate( Resources.Load("Materials/MaterialForTransparent") ) as Material;
        }
    }

    static public Material PearlMaterial
    {
        get{
            return Instantiate( Resources.Load("Materials/MaterialForPearl") ) as Material;
        }
    }

    static public Material MetallicMaterial
    {
        get{
            return Instantiate( Resources.Load("Materials/MaterialForMetal") ) as Material;
        }
    }

    static public Material RubberMaterial
    {
        get{
            return Instantiate( Resources.Load("Materials/MaterialForRubber") ) as Material;
        }
    }

    static public Material RubberTransMaterial
    {
        get{
            return Instantiate( Resources.Load("Materials/MaterialForRubberTrans") ) as Material;
        }
    }

    static public Material MilkyMaterial
    {
        get{
            return Instantiate( Resources.Load("Materials/MaterialForTransparent") ) as Material;
        }
    }

    static public Material GlitterMaterial
    {
        get{
            return Instantiate( Resources.Load("Materials/MaterialForGlitter") ) as Material;
        }
    }

    static public Material SatinMaterial
    {
        get{
            return Instantiate( Resources.Load("Materials/MaterialForSatin") ) as Material;
        }
    }

    static public Material SpeckleMaterialGold
    {
        get{
            return Instantiate( Resources.Load("Materials/MaterialForSpeckleGold") ) as Material;
        }
    }
    
    static public Material SpeckleMaterialSilver
    {
        get{
            return Instantiate( Resources.Load("Materials/MaterialForSpeckleSilver") ) as Material;
        }
    }
    
    static public Material SpeckleMaterialCopper
    {
        get{
            return Instantiate( Resources.Load("Materials/MaterialForSpeckleCopper") ) as Material;
        }
    }

    /// <summary>
    /// Moves event subscriptions from the previous part to the new one. The color handler is always
    /// attached. Transform, hide and selection handlers, model rebuilds for sub-models and flexible
    /// bricks, and mesh updates for generated meshes are attached only for parts placed in the
    /// world. Removing every handler from the old part is harmless even where only some were
    /// attached, since removing an absent delegate does nothing.
    /// </summary>
    private void SetLDrawPart( LDrawPart part, bool addToGameWorld )
    {
        if( _lDrawPart != null ) {
            _lDrawPart.onColorChanged -= OnUpdatePartColor;
            _lDrawPart.onHideChanged -= OnUpdatePartHide;
            _lDrawPart.TransformChanged -= OnUpdatePartTransform;
            _lDrawPart.onSelectionStateChanged -= OnSelectionStateChanged;
            _lDrawPart.onModelModified -= OnModelModified;

            if (_lDrawPart.Model != null) {
                EventDelegate.Remove(_lDrawPart.Model.onMeshModified, OnMeshModified);
            }
        }
        // A null part, as passed from OnDestroy, only detaches the old one.
        _lDrawPart = part;
        if( part != null ) {
            part.onColorChanged += OnUpdatePartColor;
            if (addToGameWorld) {
                part.TransformChanged += OnUpdatePartTransform;
                part.onHideChanged += OnUpdatePartHide;
                if (part.Model != null) {
                    if (part.Model.IsRenderedAsSubModel || part.Model.IsFlexibleBrick) {
                        part.onModelModified += OnModelModified;
                    }
                    
                    if (part.Model.IsModelForGeneratedMesh) {
                        // For Flexible string
                        EventDelegate.Add(part.Model.onMeshModified, OnMeshModified);
                    }
                }
                part.onSelectionStateChanged += OnSelectionStateChanged;
            }
        }
    }

    /// <summary>
    /// Turns the reflection probe on or off for the current color. Disabling when there is no probe
    /// is a no-op, and nothing happens without a face renderer.
    /// </summary>
    private void initReflectionProbe( bool enable )
    {
        if( !enable && mReflectionProbe == null )
        {
            return;
        }
        if( _faceMeshRenderer == null )
        {
            return;
        }
        
        // The probe is placed once at the bottom center of the face mesh bounds. For example,
        // bounds center (0, 12, 5) with min y 0 gives local position (0, 0, 5).
        if( !_hasSetProbePosition && mReflectionProbe != null && meshForFace != null )
        {
            _hasSetProbePosition = true;
            mReflectionProbe.transform.localPosition = new Vector3( meshForFace.bounds.center.x, meshForFace.bounds.min.y, meshForFace.bounds.center.z );
        }
        
        mReflectionProbe.gameObject.SetActive( enable );
        mReflectionProbe.enabled = enable;

        // When the probe is on, the face renderers blend probes and the probe renders immediately,
        // so the reflection is ready for the new material.
        if( mReflectionProbe.enabled )
        {
            _faceMeshRenderer.reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
            
            if( _faceLowMeshRenderer )
            {
                _faceLowMeshRenderer.reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
            }
            
            mReflectionProbe.RenderProbe();
        }
    }

    private LDrawPart _lDrawPart;
    public LDrawPart LDrawPart
    {
        get{
            return _lDrawPart;
        }
    }

    /// <summary>
    /// Creates a child object from the Part prefab for one sub-part, positions it from the
    /// sub-part's local transform, records it in subPartToDEMap and draws it with this element as
    /// parent. The child starts as Disable if this element is Disable, and as Enable otherwise.
    /// </summary>
    public void drawSubPart( LDrawPart subPart, bool isDividedPart, int colorCode, bool addToGameWorld, bool drawEdge, bool addRigidbody = true )
    {
        if( partPrefab == null ){
            partPrefab = Resources.Load("Part") as GameObject;
        }
        
        // Instantiated under the root, then re-parented with worldPositionStays false, so the
        // sub-part's position, rotation and scale are read as local to this element.
        GameObject go = Instantiate( partPrefab, Transform.root );
        go.name = ( subPart.PartName + "_" + colorCode.ToString() );
        go.layer = gameObject.layer;
        go.transform.SetParent( Transform, false );
        go.transform.localScale = subPart.Scale;
        go.transform.SetLocalPositionAndRotation( subPart.Position, subPart.Rotation );
        
        DrawableElement newElement = go.GetComponent<DrawableElement>();
        subPartToDEMap[subPart] = newElement;
        // World elements forward child collisions to this element's onCollision listeners.
        if( addToGameWorld )
        {
            newElement.onCollision += OnCollisionInSubPartOrDividedPart;
        }
        

        // Edges are skipped only for off-world drawing that asked for none; in the world, edges
        // are always drawn.
        if( !addToGameWorld && !drawEdge )
        {
            newElement.draw( subPart, colorCode, false, addToGameWorld, isDividedPart, addRigidbody, this );
        }
        else
        {
            newElement.draw( subPart, colorCode, true, addToGameWorld, isDividedPart, addRigidbody, this );
        }

        if( this.State == DrawableElementStateT.Disable )
        {
            newElement.UpdateEnableState( DrawableElementStateT.Disable );
        }
        else{
            newElement.UpdateEnableState( DrawableElementStateT.Enable );
        }
    }
    
    /// <summary>
    /// Copies the part's local transform onto this object; a moving part with an active probe
    /// schedules a re-render for the next frame.
    /// </summary>
    public void OnUpdatePartTransform()
    {
        Transform.localPosition = LDrawPart.Position;
        Transform.localRotation = LDrawPart.Rotation;
        Transform.localScale = LDrawPart.Scale;

        if( mReflectionProbe != null && mReflectionProbe.enabled )
        {
            HandleRenderProve();
        }
    }

    /// <summary>
    /// Hiding deactivates the object, which runs OnDisable and clears its collisions, then returns
    /// early. Showing reactivates it and re-evaluates the collision state before refreshing the
    /// probe.
    /// </summary>
    public void OnUpdatePartHide()
    {
        if (LDrawPart.IsHided) {
            gameObject.SetActive(false);
            return;
        } else {
            gameObject.SetActive(true);
            HandleCollisionState();
        }

        if (mReflectionProbe != null && mReflectionProbe.enabled)
        {
            HandleRenderProve();
        }
    }

    /// <summary>
    /// Refreshes meshes after a generated mesh changes. The same face mesh goes to both the full
    /// and low filters, and the collider takes the model's dedicated collider mesh when there is
    /// one, otherwise the face mesh.
    /// </summary>
    private void OnMeshModified()
    {
        meshForFace = LDrawPart.Model.MeshForFace;
        if (_faceMeshFilter)
        {
            _faceMeshFilter.sharedMesh = meshForFace;
        }
        if (_faceLowMeshFilter)
        {
            _faceLowMeshFilter.sharedMesh = meshForFace;
        }
        if (LDrawPart.Model.meshForCollider != null) {
            meshCollider.sharedMesh = LDrawPart.Model.meshForCollider;
        } else {
            meshCollider.sharedMesh = meshForFace;
        }
    }
    /// <summary>
    /// Rebuilds the children after the part's model changes. It destroys the box collider object
    /// and locked edges, resets the renderer cache, and walks the model's steps to draw sub-parts
    /// that are new and render as sub-models (or any sub-part of a flexed flexible brick). Children
    /// whose sub-part no longer appears in any step are destroyed and unmapped.
    /// </summary>
    public void OnModelModified(LDrawPart part) {
        
        var model = part.Model;
        

        if (model == null)
        {
            return;
        }
        // A flexible part that became its own copy is drawn as its pieces from now on.
        if (this.model != model) {
            this.model = model;
            OnMeshModified();
        }
        
        if (colliderGO != null) {
            UnityEngine.Object.Destroy(colliderGO);
            colliderGO = null;
        }

        m_ChildRenderers = null;
        createdFrame = Time.frameCount;
        foreach (var lockedEdge in lockedEdgeList) {
            UnityEngine.Object.Destroy(lockedEdge.gameObject);
        }
        lockedEdgeList.Clear();
        
        // Collects every sub-part still in the model so that stale children can be found
        // afterwards.
        var livingPartSet = new HashSet<LDrawPart>();
        
        foreach (var lDrawStep in part.Model.Steps) {
            foreach (var ldrawPrimitive in lDrawStep.SubPrimitives) {
                if ((ldrawPrimitive as LDrawPart) != null) {
                    LDrawPart subPart = ldrawPrimitive as LDrawPart;
                    livingPartSet.Add(subPart);
                    // Existing children are kept as they are; only unseen sub-parts are drawn.
                    if (!subPartToDEMap.ContainsKey(subPart)) {
                        var subModel = subPart.Model;
                        bool isRenderAsSubModel = false;
                        if (subModel != null)
                        {
                            if (subModel.IsOptimized || subModel.IsRenderedAsSubModel)
                            {
                                isRenderAsSubModel = true;
                            }
                        }    
                        if (isRenderAsSubModel || part.Model.IsFlexedFlexibleBrick) {
                            // Color 16 inherits the part's color. The divided flag is set unless
                            // the model is a user-level sub-model, and rigidbodies are omitted
                            // only for flexible strings, 3mm hoses and soft axles.
                            drawSubPart(subPart, !part.Model.IsUserLevelSubModel, subPart.ColorCode == 16 ? part.ColorCode : subPart.ColorCode,
                                true, Preferences.Instance.Appearance.OutlineEdge.Value,
                                !part.Model.IsFlexibleBrick ||
                                (part.Model.PartInfo.flexiblePartType != FlexiblePartType.String &&
                                 part.Model.PartInfo.flexiblePartType != FlexiblePartType.Hose_3mm &&
                                 part.Model.PartInfo.flexiblePartType != FlexiblePartType.SoftAxle));
                        }
                    }
                }
            }
        }
        
        // Removals are collected first because the dictionary cannot be changed while its keys are
        // being enumerated.
        var removePartSet = new HashSet<LDrawPart>();
        foreach (var pt in subPartToDEMap.Keys) {
            if (!livingPartSet.Contains(pt)) {
                DestroyImmediate(subPartToDEMap[pt].gameObject);
                removePartSet.Add(pt);
            }
        }
        foreach (var pt in removePartSet) {
            subPartToDEMap.Remove(pt);
        }
        
    }
    
    /// <summary>
    /// Sets this element and its children to enabled or dimmed. parentState is the state pushed
    /// down from above, and enabledPartSet, when given, disables any non-submodel part missing from
    /// it. User-level sub-models and modified assembly bricks follow editingPartTree, a path of
    /// parts leading down to the one being edited. Plain parts only switch between Enable and
    /// Disable, and repaint only on an actual change.
    /// </summary>
    public void UpdateEnableState(
        DrawableElementStateT parentState = DrawableElementStateT.Enable, List<LDrawPart> editingPartTree = null,
        HashSet<LDrawPart> enabledPartSet = null)
    {
        if (LDrawPart == null)
        {
            return;
        }

        // Example: with enabledPartSet {P}, a plain child Q that receives Enable from its parent
        // is turned to Disable here, while a user-level sub-model keeps Enable.
        if (parentState == DrawableElementStateT.Enable
            && enabledPartSet != null 
            && !enabledPartSet.Contains(LDrawPart)
            && !LDrawPart.Model.IsUserLevelSubModel)
        {
            parentState = DrawableElementStateT.Disable;
        }
        
        // An element in Collision first drops all its overlap counts, both here and in its peers,
        // before its state is rewritten.
        if (State == DrawableElementStateT.Collision)
        {
            ClearCollision();
        }
        
        if (LDrawPart.Model.IsUserLevelSubModel || LDrawPart.Model.IsModifiedAssemblyBrick)
        {
            if (editingPartTree != null) {
                // The path ends here when nothing is being edited and only this part remains in
                // it, or when an editing part exists and the path is non-empty; then every child
                // is enabled. Example: with no editing part and path [A, B], A takes the else
                // branch, passes [B] to child B and disables its other children, and B, seeing a
                // one-item path, enables all of its own children.
                if ((AssemblyManager.Instance.EditingPart == null && editingPartTree.Count == 1) ||
                    (AssemblyManager.Instance.EditingPart != null && editingPartTree.Count > 0)) {
                    foreach (var pt in subPartToDEMap.Values)
                    {
                        // Modified assembly bricks pass no enabledPartSet down, so their children
                        // are never filtered by it.
                        pt.UpdateEnableState(DrawableElementStateT.Enable, null, LDrawPart.Model.IsModifiedAssemblyBrick ? null : enabledPartSet);
                    }
                    // A modified assembly brick does not take its State here; the plain-part logic
                    // below sets it instead.
                    if (!LDrawPart.Model.IsModifiedAssemblyBrick)
                    {
                        State = DrawableElementStateT.Enable;
                    }
                }
                else
                {
                    // A copy is made so that removing the first item does not alter the list the
                    // caller passed in.
                    var newEditingPartTree = new List<LDrawPart>(editingPartTree);
                    newEditingPartTree.RemoveAt(0);
                    foreach (var pt in subPartToDEMap.Keys) {
                        var de = subPartToDEMap[pt];
                        // Only the child matching the next path item stays enabled and continues
                        // down the path.
                        if (pt == newEditingPartTree[0]) {
                            de.UpdateEnableState(DrawableElementStateT.Enable, newEditingPartTree,
                                LDrawPart.Model.IsModifiedAssemblyBrick ? null : enabledPartSet);
                        } else {
                            de.UpdateEnableState(DrawableElementStateT.Disable);
                        }
                    }

                    if (!LDrawPart.Model.IsModifiedAssemblyBrick)
                    {
                        State = DrawableElementStateT.Disable;
                    }
                }
            } else {
                // Without an editing path, the pushed state simply flows to every child.
                foreach (var pt in subPartToDEMap.Values) {
                    pt.UpdateEnableState(parentState, null, enabledPartSet);
                }

                if (!LDrawPart.Model.IsModifiedAssemblyBrick)
                {
                    State = parentState;
                }
            }

            // Sub-models stop here; a modified assembly brick continues so that its own renderers
            // are updated as a plain part.
            if (!LDrawPart.Model.IsModifiedAssemblyBrick)
            {
                return;
            }
        }
        
        
        // ExitCollision counts as enabled, and returning on an unchanged state avoids repainting
        // and re-layering.
        if (parentState == DrawableElementStateT.Enable
            || parentState == DrawableElementStateT.ExitCollision)
        {
            if (State == DrawableElementStateT.Enable)
            {
                return;
            }

            State = DrawableElementStateT.Enable;
            UpdatePartColorRecursively(State, LDrawPart.ColorCode, true);
            // Enabled parts' box colliders sit on the Default layer; disabled ones move to the
            // Collider layer below.
            changeLayerOfBoxCollider("Default");
            if (mReflectionProbe != null && mReflectionProbe.enabled)
            {
                HandleRenderProve();
            }
        }
        else
        {
            if (State == DrawableElementStateT.Disable)
            {
                return;
            }
            State = DrawableElementStateT.Disable;
            UpdatePartColorRecursively(State, LDrawPart.ColorCode, false);
            changeLayerOfBoxCollider("Collider");
        }
    }

    /// <summary>
    /// Shows or hides this element's box collider object and, recursively, those of all children.
    /// Hiding also clears the counts that came from those box colliders, both in this element and
    /// in its peers.
    /// </summary>
    void enableCollider(bool enable)
    {
        if( colliderGO != null )
        {
            colliderGO.SetActive( enable );

            if (false == enable)
            {
                ClearCollisionByMyBoxCollider();
            }
        }

        foreach( DrawableElement de in subPartToDEMap.Values )
        {
            de.enableCollider( enable );
        }
    }
    
    /// <summary>
    /// Applies the collision check preference to the box colliders of this element and every
    /// DrawableElement below it. The walk follows the transform hierarchy and descends only through
    /// children that carry a DrawableElement; a child without one ends that branch.
    /// </summary>
    public void SetUseCollisionRecursively(Transform trans = null)
    {
        DrawableElement de;
        if (trans == null)
        {
            de = this;
            trans = Transform;
        }
        else
        {
            de = trans.GetComponent<DrawableElement>();
        }
        
        if (de == null)
        {
            return;
        }
        // Box colliders follow the preference; turning it off also clears the overlaps they
        // contributed.
        if (de.colliderGO != null)
        {
            de.colliderGO.SetActive(Preferences.Instance.BelleMexConfig.UseCollisionCheck);
            if (!Preferences.Instance.BelleMexConfig.UseCollisionCheck)
            {
                de.ClearCollisionByMyBoxCollider();
            }
        }
        
        var childCount = trans.childCount;
        for (int i = 0; i < childCount; i++)
        {
            var subElTrans = trans.GetChild(i);
            var subEl = subElTrans.GetComponent<DrawableElement>();
            if (subEl != null)
            {
                SetUseCollisionRecursively(subElTrans);
            }
        }
    }

    /// <summary>
    /// Paints this element with ColorCodeForStabilityTest instead of its part's color, using the
    /// full-quality face material for the colored faces too. Non-user sub-models and divided parts
    /// copy their State and test color to every DrawableElement below them and repaint those.
    /// </summary>
    public void updateStateForStabilityTest()
    {
        Material mtrForFace = GetMaterialForColorCode( ColorCodeForStabilityTest );
        Material mtrForColoredFace = GetMaterialForColorCode( ColorCodeForStabilityTest );
        Material mtrForEdge = getMaterialForEdge( ColorCodeForStabilityTest );

        if( _faceMeshRenderer != null )
        {
            _faceMeshRenderer.sharedMaterial = mtrForFace;
        }
        if( _faceLowMeshRenderer != null )
        {
            _faceLowMeshRenderer.sharedMaterial = mtrForFace;
        }
        if( _coloredFaceMeshRenderer != null )
        {
            _coloredFaceMeshRenderer.sharedMaterial = mtrForColoredFace;
        }
        if( _coloredFaceLowMeshRenderer != null )
        {
            _coloredFaceLowMeshRenderer.sharedMaterial = mtrForColoredFace;
        }
        if( _edgeMeshRenderer != null )
        {
            _edgeMeshRenderer.sharedMaterial = mtrForEdge;
        }

        if( (LDrawPart.Model.IsRenderedAsSubModel 
               && !LDrawPart.Model.IsUserLevelSubModel ) || LDrawPart.Model.subPartsForDividingVertex != null)
        {
            DrawableElement[] pts = Transform.GetComponentsInChildren<DrawableElement>();
            foreach( DrawableElement pt in pts )
            {
                if( pt != this && pt.LDrawPart != null )
                {
                    pt.State = this.State;
                    pt.ColorCodeForStabilityTest = this.ColorCodeForStabilityTest;
                    pt.updateStateForStabilityTest();
                }
            }
        }
    }

    /// <summary>
    /// Configures the reflection probe for atlas materials with the same category rule as
    /// GetMaterialForColorCode: categories 2 and 4 enable it, and all other categories and unknown
    /// colors disable it.
    /// </summary>
    private void InitReflectionProbeForAtlasMaterial(int colorCode)
    {
        StudioColor colorInfo = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        if( colorInfo != null ) {
            switch( colorInfo.CategoryIndex ) {
                /*
                 * Colors             
                 * -----------------------
                 * Solid               - 0
                 * Transparent         - 1
                 * Momentary           - 2
                 * Pearl               - 3
                 * Metallic            - 4
                 * Milky (Transparent) - 5
                 * Glitter             - 6
                 * Speckle             - 7
                 * Rubber              - 8
                 * Satin               - 9
                 */
                case 0:
                case 1:
                case 3:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                    initReflectionProbe( false );
                    break;
                case 2:
                case 4:
                    initReflectionProbe( true );
                    break;
            }
        }
        else {
            initReflectionProbe( false );
        }
    }

    /// <summary>
    /// Face material for this element, cached for one color code so repeated calls with the same
    /// code skip the lookup. Models with an atlas get an atlas material built from the full-quality
    /// material. Otherwise, world elements above rendering quality 3 use the full-quality material,
    /// and everything else uses the render-texture one.
    /// </summary>
    private Material GetMaterialForFace(int colorCode, bool addToGameWorld)
    {
        // To reduce String creation
        if (_cachedFaceMaterial != null && _cachedFaceMaterialColorCode == colorCode) 
        {
            return _cachedFaceMaterial;
        }

        _cachedFaceMaterialColorCode = colorCode;
        if (LDrawPart?.Model?.Atlas != null) {
            _cachedFaceMaterial = LDrawPart.Model.Atlas.GetMaterial(colorCode,
                GetMaterialForColorCode(colorCode));
            // Only world elements at rendering quality above 3 configure a reflection probe for
            // atlas colors.
            if (addToGameWorld && Preferences.Instance.Appearance.RenderingQuality.Value > 3) {
                InitReflectionProbeForAtlasMaterial(colorCode);
            }
            return _cachedFaceMaterial;
        }
        
        if( addToGameWorld && Preferences.Instance.Appearance.RenderingQuality.Value > 3 )
        {
            _cachedFaceMaterial = GetMaterialForColorCode(colorCode);
        }
        else
        {
            _cachedFaceMaterial = GetMaterialForRenderTexture(colorCode);
        }

        return _cachedFaceMaterial;
    }
    
    /// <summary>
    /// Applies the materials for a state to this element and, for sub-models and divided parts, to
    /// all children. It returns false only when Disable or Collision leaves colors unchanged
    /// because IsCollisionColorChange is off, which also stops the recursion. In preview mode, the
    /// State fields of this element and its children are left as they are.
    /// </summary>
    bool UpdatePartColorRecursively(DrawableElementStateT state, int newColorCode, bool isEnabled)
    {
        bool result = true;
        
        if (!IsPreviewMode)
        {
            State = state;
        }

        if( LDrawPart == null )
        {
            return true;
        }

        // Colliders are re-enabled first, so any state other than Disable ends with them switched
        // on.
        meshCollider.enabled = true;
        if( meshCollider2 != null )
        {
            meshCollider2.enabled = true;
        }

        switch (state) {
            case DrawableElementStateT.Enable:
            case DrawableElementStateT.ExitCollision: {
                Material faceMaterial;
                // Generated strings always use their per-color string material.
                if (LDrawPart.Model.IsModelForGeneratedString) {
                    faceMaterial = getMaterialForFlexibleString(newColorCode);
                } else {
                    faceMaterial = GetMaterialForFace(newColorCode, true);
                }
                
                Material coloredMaterial = getMaterialForColoredFace();
                Material edgeMaterial = getMaterialForEdge(newColorCode);
                if (_faceMeshRenderer != null) {
                    _faceMeshRenderer.sharedMaterial = faceMaterial;
                }
                if (_faceLowMeshRenderer != null) {
                    _faceLowMeshRenderer.sharedMaterial = faceMaterial;
                }
                if (_coloredFaceMeshRenderer != null) {
                    _coloredFaceMeshRenderer.sharedMaterial = coloredMaterial;
                }
                if (_coloredFaceLowMeshRenderer != null) {
                    _coloredFaceLowMeshRenderer.sharedMaterial = coloredMaterial;
                }
                if (_edgeMeshRenderer != null) {
                    _edgeMeshRenderer.sharedMaterial = edgeMaterial;
                }
            }
                break;
            case DrawableElementStateT.Disable:
            case DrawableElementStateT.Collision: {
                // Only Disable turns the colliders off and releases the overlaps seen by the mesh
                // colliders; Collision keeps them on so the overlap can later end.
                if (state == DrawableElementStateT.Disable) {
                    if (meshCollider != null) {
                        meshCollider.enabled = false;
                    }

                    if (meshCollider2 != null) {
                        meshCollider2.enabled = false;
                    }
                    
                    ClearCollisionByMyMeshCollider();
                }

                if (IsCollisionColorChange) {
                    var dimmedMaterial = DefaultDisableMaterial;
                    var dimmedEdgeMaterial = DisabledEdgeMaterial;
                    if (_faceMeshRenderer != null) {
                        _faceMeshRenderer.sharedMaterial = dimmedMaterial;
                    }
                    if (_faceLowMeshRenderer != null) {
                        _faceLowMeshRenderer.sharedMaterial = dimmedMaterial;
                    }
                    if (_coloredFaceMeshRenderer != null) {
                        _coloredFaceMeshRenderer.sharedMaterial = dimmedMaterial;
                    }
                    if (_coloredFaceLowMeshRenderer != null) {
                        _coloredFaceLowMeshRenderer.sharedMaterial = dimmedMaterial;
                    }
                    if (_edgeMeshRenderer != null) {
                        _edgeMeshRenderer.sharedMaterial = dimmedEdgeMaterial;
                    }
                }
                else
                {
                    result = false;
                }
            }
                break;
        }

        if( result )
        {
            if( LDrawPart.Model.IsRenderedAsSubModel 
                   || LDrawPart.Model.subPartsForDividingVertex != null)
            {
                var pts = subPartToDEMap.Values;
                foreach( var pt in pts )
                {
                    if (!IsPreviewMode)
                    {
                        pt.State = state;
                    }
                    // Children with code 16 inherit the color passed in, and the others keep their
                    // own. Example: a parent repainted with code 4 repaints a code-16 child with 4
                    // and a code-1 child with 1.
                    if( pt.LDrawPart.ColorCode == 16 )
                    {
                        pt.UpdatePartColorRecursively( state, newColorCode, isEnabled );
                    }
                    else
                    {
                        pt.UpdatePartColorRecursively( state, pt.LDrawPart.ColorCode, isEnabled);
                    }
                }
            }
        }
        return result;
    }

    void OnUpdatePartColor()
    {
        HandleUpdatePartColorByState();
    }
    
    /// <summary>
    /// Selected parts move to the Ignore Raycast layer and, when collision checking is on, lose
    /// their box colliders; their color is queued for repaint. Deselecting restores the Default
    /// layer and the box colliders.
    /// </summary>
    void OnSelectionStateChanged( LDrawPart part )
    {
        if( part.IsSelected )
        {
            changeLayer( "Ignore Raycast" );

            if (Preferences.Instance.BelleMexConfig.UseCollisionCheck)
            {
                enableCollider( false );
            }
            HandleUpdatePartColorByState();
        }
        else
        {
            changeLayer( "Default" );
            if (Preferences.Instance.BelleMexConfig.UseCollisionCheck) {
                enableCollider(true);
            }
        }
    }

    /// <summary>
    /// Sets the layer on this object and on every child element, recursively through
    /// subPartToDEMap.
    /// </summary>
    public void changeLayer( string name )
    {
        int layer = LayerMask.NameToLayer( name );
        gameObject.layer = layer;

        var pts = subPartToDEMap.Values;
        foreach( DrawableElement pt in pts )
        {
            pt.changeLayer( name );
        }
    }
    
    /// <summary>
    /// Changes the layer of the box collider object alone, when it exists; the loop then calls
    /// changeLayer on each child element.
    /// </summary>
    public void changeLayerOfBoxCollider( string name )
    {
        if (colliderGO != null)
        {
            int layer = LayerMask.NameToLayer(name);
            colliderGO.layer = layer;
        }

        var pts = subPartToDEMap.Values;
        foreach( DrawableElement pt in pts )
        {
            pt.changeLayer( name );
        }
    }

    private List<Transform> lockedEdgeList = new List<Transform>();

    /// <summary>
    /// Builds this element for a part. It binds events, draws children for sub-models and divided
    /// pieces, and assigns face, colored-face and edge meshes and materials. For world elements it
    /// also sets up mesh colliders and box colliders from the physics database, and removes
    /// renderers whose mesh is missing. drawSubPart calls it for each child with this element as
    /// parentDrawableElement.
    /// </summary>
    public void draw(
        LDrawPart part, int colorCode, bool drawEdge = true, bool addToGameWorld = true,
        bool isDividedPart = false, bool addRigidBody = true, DrawableElement parentDrawableElement = null
    ) {
        HavingRigidBody = addRigidBody;
        createdFrame = Time.frameCount;
        SetLDrawPart( part, addToGameWorld );
        this.model = part.Model;

        this._isDividedPart = isDividedPart;
        this._parentElement = parentDrawableElement;

        // Only the map is reset; child objects already present are not destroyed here.
        this.subPartToDEMap.Clear();

        // World parts drawn without a rigidbody lose the prefab's Rigidbody component.
        if( addToGameWorld && !addRigidBody )
        {
            Destroy( this.GetComponent<Rigidbody>() );
        }

        // Enable state and hide state are applied before any mesh is assigned.
        UpdateEnableState();
        OnUpdatePartHide();
        bool isDrawAsSubModel = false;
        // User-level sub-models draw their children as normal parts; other sub-models mark them as
        // divided, so their collisions are counted on this element.
        if (part.Model.IsRenderedAsSubModel)
        {
            if (!part.Model.IsUserLevelSubModel)
            {
                isDrawAsSubModel = true;
            }
            
            foreach (var step in part.Model.Steps) {
                foreach (var child in step.SubPrimitives) {
                    LDrawPart subPart = child as LDrawPart;
                    if (subPart != null) {
                        int colorCodeForSubPart = child.ColorCode;
                        if( colorCodeForSubPart == 16 )
                        {
                            colorCodeForSubPart = colorCode;
                        }
                        drawSubPart(subPart, isDrawAsSubModel, colorCodeForSubPart, addToGameWorld, drawEdge,
                            !part.Model.IsFlexibleBrick ||
                            (part.Model.PartInfo.flexiblePartType != FlexiblePartType.String &&
                             part.Model.PartInfo.flexiblePartType != FlexiblePartType.Hose_3mm &&
                             part.Model.PartInfo.flexiblePartType != FlexiblePartType.SoftAxle));
                    }
                }
            }
        }

        // Pieces listed for dividing vertices are always drawn as divided parts.
        if( part.Model.subPartsForDividingVertex != null ){
            foreach( LDrawPart subPart in part.Model.subPartsForDividingVertex ){

                int colorCodeForSubPart = subPart.ColorCode;
                if( colorCodeForSubPart == 16 )
                {
                    colorCodeForSubPart = colorCode;
                }
                drawSubPart( subPart, true, colorCodeForSubPart, addToGameWorld, drawEdge, addRigidBody );
            }
        }

        LDrawModel modelForLocked = null;

        // Off-world elements drop their LODGroup. World elements look up a second model by part
        // name, whose meshes feed the low-detail renderers, and fall back to the part's own model.
        if (!addToGameWorld)
        {
            DestroyImmediate( GetComponent<LODGroup>() );
        }
        else
        {
            modelForLocked = ModelLibrary.Instance.getModelForFileName(part.PartName, true);
        }

        meshForFace = part.Model.MeshForFace;

        if (modelForLocked == null)
        {
            modelForLocked = part.Model;
        }
        Material mtrForFace;

        if (part.Model.IsModelForGeneratedString) {
            mtrForFace = getMaterialForFlexibleString(colorCode);
        }
        else {
            mtrForFace = GetMaterialForFace(colorCode, addToGameWorld);
        }
        // ReSharper disable once PossibleNullReferenceException
        _faceMeshRenderer.sharedMaterial = mtrForFace;
        _faceMeshFilter.sharedMesh = meshForFace;

        // Low-detail renderers are filled only for world elements.
        if (addToGameWorld)
        {
            _faceLowMeshRenderer.sharedMaterial = mtrForFace;
            _faceLowMeshFilter.sharedMesh = modelForLocked.MeshForFace;
        }

        meshForColoredFace = part.Model.MeshForColoredFace;

        _coloredFaceMeshFilter.sharedMesh = meshForColoredFace;
        if (addToGameWorld)
        {
            _coloredFaceLowMeshFilter.sharedMesh = modelForLocked.MeshForColoredFace;
        }


        if( _edgeMeshRenderer != null ){
            if (part.Model.MeshForEdge != null)
            {
                Material mtrForEdge = getMaterialForEdge(colorCode);
                meshForEdge = part.Model.MeshForEdge;
                _edgeMeshRenderer.sharedMaterial = mtrForEdge;
                _edgeMeshFilter.sharedMesh = meshForEdge;
            }
        }

        // Mesh colliders use whichever of the face and colored-face meshes exist; when both exist,
        // a second MeshCollider is added for the colored faces.
        if (addToGameWorld) {
            if (meshForColoredFace == null) {
                meshCollider.sharedMesh = meshForFace;
                meshCollider2 = null;
            } else if (meshForFace == null) {
                meshCollider.sharedMesh = meshForColoredFace;
                meshCollider2 = null;
            } else
            {
                meshCollider.sharedMesh = meshForFace;
                meshCollider2 = gameObject.AddComponent<MeshCollider>();
                meshCollider2.sharedMesh = meshForColoredFace;
            }

            // Box colliders come from the physics database only for undivided, non-user-level
            // parts whose physics is loaded.
            if (!isDividedPart) {
                List<ICollider> colliderList = null;
                if (part.Model.IsUserLevelSubModel == false && ((IPhysicsDatabaseService)ColliderDatabaseService.Instance).IsPhysicsForModelLoaded(part.PartName))
                {
                    colliderList = part.Model.ColliderList;
                }

                if (colliderList != null) {
                    // A holder object under this element receives all unrotated and axis-aligned
                    // boxes, and its trigger events are routed to the box handlers.
                    Part_BoxCollider boxCollider = Part_BoxCollider.Instantiate(Transform);
                    boxCollider.transform.localScale = Vector3.one;
                    boxCollider.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
                    boxCollider.onTriggerEnter = HandleBoxColliderTriggerEnter;
                    boxCollider.onTriggerExit = HandleBoxColliderTriggerExit;

                    var boxColliderGo = boxCollider.gameObject;
                    bool hasCollider = false;
                    int orientedColliderCount = 0;
                    foreach (ICollider collider in colliderList) {
                        if ((ColliderType)collider.ColliderType == ColliderType.Box) {
                            numOfCollider++;
                            ColliderBox colliderBox = (ColliderBox)collider;
                            
                            // NOTE: BoxCollider consumes 152B memory according to 
                            //  https://docs.unity3d.com/2022.3/Documentation/Manual/performance-memory-overview.html#:~:text=Meshes-,use%20152,-B%20of%20memory
                            //  And what we calculate here should be multipled by 8 to get the bytes.
                            long estimatedSizeInBytes = (long)(8 * colliderBox.Size.x * colliderBox.Size.y * colliderBox.Size.z);
                            // Worked example: a box with Size (2, 3, 4) is estimated at 8 × 24 =
                            // 192 bytes. The manager may refuse it, in which case the box is
                            // skipped and not added to the manager.
                            if (ColliderCountManager.Instance.CanAddCollider(estimatedSizeInBytes)) {
                                BoxCollider boxColliderComp = CreateBoxCollider(colliderBox, boxColliderGo,
                                    ref orientedColliderCount);
                                ColliderCountManager.Instance.AddCollider(estimatedSizeInBytes, boxColliderComp);
                                hasCollider = true;
                            }
                        }
                    }

                    // The holder stays only if at least one box was accepted, and it is active
                    // only while collision checking is on.
                    if (hasCollider) {
                        boxColliderGo.SetActive(Preferences.Instance.BelleMexConfig.UseCollisionCheck);

                        colliderGO = boxColliderGo;
                    } else {
                        Destroy(boxColliderGo);
                        boxColliderGo = null;
                        colliderGO = null;
                    }
                }
            }

        }

        // World elements destroy renderer objects whose mesh is missing and null their fields,
        // which is why the other methods null-check these renderers.
        if (addToGameWorld)
        {
            if (meshForFace == null)
            {
                Destroy(_faceMeshRenderer.gameObject);
                Destroy(_faceLowMeshRenderer.gameObject);

                _faceMeshRenderer = null;
                _faceLowMeshRenderer = null;
                _faceMeshFilter = null;
                _faceLowMeshFilter = null;
            }

            if (meshForColoredFace == null)
            {
                Destroy(_coloredFaceMeshRenderer.gameObject);
                Destroy(_coloredFaceLowMeshRenderer.gameObject);

                _coloredFaceMeshRenderer = null;
                _coloredFaceLowMeshRenderer = null;
                _coloredFaceMeshFilter = null;
                _coloredFaceLowMeshFilter = null;
            }
        }
    }

    /// <summary>
    /// Adds one trigger BoxCollider for a physics box. Size is doubled, so the box size is treated
    /// as half extents: Size (1, 2, 3) becomes (2, 4, 6). Unrotated boxes go straight onto the
    /// holder with the matrix position as center. Boxes rotated by a multiple of 90 degrees also go
    /// onto the holder, with their size axes swapped by the rotation, and any other rotation gets
    /// its own tagged child object that carries the rotation.
    /// </summary>
    private static BoxCollider CreateBoxCollider(ColliderBox colliderBox, GameObject newGameObjectForCollider, ref int orientedColliderCount)
    {
        var localPosition = colliderBox.TransformMatrix.GetPosition();
        var rotation = colliderBox.TransformMatrix.rotation;

        var size = colliderBox.Size * 2;
        
        GameObject gameObject;
        if (RotationUtility.IsIdentity(rotation))
        {
            gameObject = newGameObjectForCollider;
        }
        else if (RotationUtility.TryGetAxisAlignedRotation(rotation, out var alignedRotation))
        {
            gameObject = newGameObjectForCollider;

            // NOTE: this restores the rotation in exchange for flipped size
            size = alignedRotation * size;
            // Rotating can make components negative: a 90-degree turn about Y maps (2, 4, 6) to
            // (6, 4, -2), and the absolute values give (6, 4, 2).
            size.x = Mathf.Abs(size.x);
            size.y = Mathf.Abs(size.y);
            size.z = Mathf.Abs(size.z);
        }
        else
        {
            // NOTE: this is a rotated box collider.
            //  There will be a problem with regards to vertical layer collision so need further fix.
            gameObject = new GameObject($"{OrientedColliderTag}{orientedColliderCount++}");
            // The child is named with the running count and sits at the box position, so the
            // collider center becomes zero in its own space.
            gameObject.transform.SetParent(newGameObjectForCollider.transform, worldPositionStays: false);
            gameObject.transform.SetLocalPositionAndRotation(localPosition, rotation);
            gameObject.tag = OrientedColliderTag;

            localPosition = Vector3.zero;
        }

        var boxCollider = gameObject.AddComponent<BoxCollider>();
        boxCollider.size = size;
        boxCollider.center = localPosition;
        boxCollider.isTrigger = true;
        return boxCollider;
    }

    /// <summary>
    /// Deactivation, including hiding, drops every overlap so that peers stop counting this
    /// element.
    /// </summary>
    private void OnDisable()
    {
        ClearCollision();
    }

    /// <summary>
    /// Called by a peer whose box colliders lost this element; the matching count in this element's
    /// mesh collider is cleared.
    /// </summary>
    private void ClearCollisionByOtherBoxCollider(int instanceId)
    {
        _collisionCountTable?.ClearCountInMyMeshCollider(instanceId);
        HandleCollisionState();
    }

    /// <summary>
    /// Drops every count that this element's box colliders contributed, and asks each peer involved
    /// to clear the mirrored count it keeps for its mesh collider, since both sides saw the same
    /// trigger pair.
    /// </summary>
    private void ClearCollisionByMyBoxCollider()
    {
        bool needCleaning = false;
        if (_collisionCountTable?.Count > 0)
        {
            int myId = _instanceId;
            foreach (var entry in _collisionCountTable.Entries)
            {
                if (entry.CountInMyBoxColliders != 0)
                {
                    // I'm gonna lose the collisions that I know because of myself, so all collided peer should stop counting them
                    entry.DrawableElement.ClearCollisionByOtherBoxCollider(myId);
                }
            }

            needCleaning = true;
            _collisionCountTable.ClearAllCountsInMyBoxColliders();
        }

        if (needCleaning)
        {
            HandleCollisionState();
        }
    }
    
    /// <summary>
    /// Mirror of ClearCollisionByOtherBoxCollider: a peer's mesh collider lost this element, so the
    /// count in this element's box colliders is cleared.
    /// </summary>
    private void ClearCollisionByOtherMeshCollider(int instanceId)
    {
        _collisionCountTable?.ClearCountInMyBoxColliders(instanceId);
        HandleCollisionState();
    }
    
    /// <summary>
    /// Mirror of ClearCollisionByMyBoxCollider for the mesh colliders; the Disable repaint calls it
    /// when the mesh colliders are switched off.
    /// </summary>
    private void ClearCollisionByMyMeshCollider()
    {
        bool needCleaning = false;
        if (_collisionCountTable?.Count > 0)
        {
            int myId = _instanceId;
            foreach (var entry in _collisionCountTable.Entries)
            {
                if (entry.CountInMyMeshCollider != 0)
                {
                    // I'm gonna lose the collisions that I know because of myself, so all collided peer should stop counting them
                    entry.DrawableElement.ClearCollisionByOtherMeshCollider(myId);
                }
            }

            needCleaning = true;
            _collisionCountTable.ClearAllCountsInMyMeshCollider();
        }

        if (needCleaning)
        {
            HandleCollisionState();
        }
    }

    /// <summary>
    /// Removes a peer entirely, as when that peer clears its own table.
    /// </summary>
    private void ClearCollisionWithElement(int instanceId)
    {
        _collisionCountTable?.Remove(instanceId);
        HandleCollisionState();
    }

    /// <summary>
    /// Removes this element from every peer's table and empties its own. It does not repaint
    /// itself.
    /// </summary>
    private void ClearCollision()
    {
        int myId = _instanceId;
        _receiveCollisionUpdate = false;
        if (_collisionCountTable == null)
        {
            return;
        }
        foreach (var entry in _collisionCountTable.Entries)
        {
            // As I'm removed, I will stop counting all collisions related to me.
            entry.DrawableElement.ClearCollisionWithElement(myId);
        }
        _collisionCountTable.Clear();
    }

    public void OnDestroy()
    {
        // Unregistering before preview mode is switched off means UpdateCollisionStateGlobal no
        // longer visits this element.
        s_DrawableElementList.Remove( this );
        // Destroying any element turns preview mode off, repainting the parts with their collision
        // states; done while this element still has its part, as the world's map may still hold it.
        IsPreviewMode = false;
        SetLDrawPart( null , false );

        // Box colliders are released through ColliderCountManager before the holder object is
        // destroyed.
        if (colliderGO != null) {
            ColliderCountManager.Instance.DestroyCollidersInGameObject(colliderGO);
            Destroy(colliderGO);
        }

        ClearCollision();
    }
    
    /// <summary>
    /// Returns if just entered.
    /// </summary>
    bool RegisterCollision(DrawableElement otherElement, bool isInMyBoxCollider)
    {
        // The table is created on the first overlap. A true result means this peer went from zero
        // to one in that collider kind; for example, when two boxes of one peer enter, the counts
        // go to 1 and then 2, and only the first call returns true.
        var table = _collisionCountTable ?? (_collisionCountTable = new CollisionCountTable());
        int otherInstanceId = otherElement._instanceId;

        if (isInMyBoxCollider)
        {
            return table.TryModifyCountInMyBoxColliders(otherInstanceId, otherElement, 1, out var newCount)
                   && newCount == 1;
        }
        else
        {
            return table.TryModifyCountInMyMeshCollider(otherInstanceId, otherElement, 1, out var newCount)
                   && newCount == 1;
        }
    }

    /// <summary>
    /// Resolves the element that owns the other collider, ignores itself and its own divided
    /// pieces, and counts a divided piece as its parent. The state is re-evaluated only on a first
    /// overlap, but both callbacks fire on every enter.
    /// </summary>
    void EnterCollision(Collider other, bool isInMyBoxCollider)
    {
        if (!TryGetColliderDrawableElement(other, out var drawableElement) || drawableElement == this)
        {
            return;
        }
        // Divided parts' drawable elements are something we don't need to treat.
        //  for examples the old hinges 2d7v does.
        if(drawableElement._isDividedPart && this == drawableElement._parentElement) {
            return;
        }
        if(drawableElement._isDividedPart) {
            drawableElement = drawableElement._parentElement;
        }
        if (RegisterCollision(drawableElement, isInMyBoxCollider))
        {
            HandleCollisionState();
        }

        onTriggerCollision?.Invoke(DrawableElementStateT.Collision);
        onCollision?.Invoke(other);
    }

    /// <summary>
    /// Returns if the collision completely exits.
    /// </summary>
    bool DeregisterCollision(DrawableElement otherElement, bool isInMyBoxCollider)
    {
        // Without a table nothing was ever counted. A true result means the count for that
        // collider kind reached zero; the peer may still be counted in the other kind.
        var table = _collisionCountTable;
        if (table == null)
        {
            return false;
        }
        
        var otherInstanceId = otherElement._instanceId;
        if (isInMyBoxCollider)
        {
            return table.TryModifyCountInMyBoxColliders(otherInstanceId, otherElement, -1, out var newCount)
                   && newCount == 0;
        }
        else
        {
            return table.TryModifyCountInMyMeshCollider(otherInstanceId, otherElement, -1, out var newCount)
                   && newCount == 0;
        }
    }
    
    /// <summary>
    /// Mirror of EnterCollision. It returns early when no overlap was ever recorded, and fires
    /// onTriggerCollision with ExitCollision on every exit.
    /// </summary>
    void ExitCollision(Collider other, bool isInMyBoxCollider)
    {
        if (_collisionCountTable == null)
        {
            return;
        }
        if (!TryGetColliderDrawableElement(other, out var drawableElement) || drawableElement == this)
        {
            return;
        }
        // Divided parts' drawable elements are something we don't need to treat.
        //  for examples the old hinges 2d7v does.
        if(drawableElement._isDividedPart && this == drawableElement._parentElement) {
            return;
        }
        if(drawableElement._isDividedPart) {
            drawableElement = drawableElement._parentElement;
        }
        if (DeregisterCollision(drawableElement, isInMyBoxCollider))
        {
            HandleCollisionState();
        }
        
        onTriggerCollision?.Invoke(DrawableElementStateT.ExitCollision);
    }
    
    /// <summary>
    /// Maps a collider to its element: mesh colliders belong to the element itself, holder boxes
    /// sit one level below it, and oriented boxes sit two levels below.
    /// </summary>
    bool TryGetColliderDrawableElement(Collider other, out DrawableElement element)
    {
        Component owner = other is BoxCollider
            ? other.CompareTag(OrientedColliderTag)
                ? other.transform.parent.parent   // CollisionA <- Box <- OrientedColliderX
                : other.transform.parent                // CollisionA <- Box
            : other // CollisionA
            ;
        return owner.TryGetComponent(out element);
    }

    /// <summary>
    /// Turns the count table into a state, and never marks disabled elements. Any peer with a
    /// nonzero count, with collision checking on, moves the element to Collision; having no peers
    /// moves it from Collision to ExitCollision. Only a real transition records the flag for
    /// UpdateCollisionStateGlobal and queues a repaint.
    /// </summary>
    private void HandleCollisionState()
    {
        if (_collisionCountTable == null || State == DrawableElementStateT.Disable)
        {
            return;
        }
        
        bool isColliding = _collisionCountTable.Count > 0 && Preferences.Instance.BelleMexConfig.UseCollisionCheck;
        if (isColliding)
        {
            if (State == DrawableElementStateT.Collision || State == DrawableElementStateT.Disable)
            {
                return;
            }
            State = DrawableElementStateT.Collision;
        }
        else
        {
            if (State != DrawableElementStateT.Collision && State != DrawableElementStateT.Disable)
            {
                return;
            }
            State = DrawableElementStateT.ExitCollision;
        }

        _receiveCollisionUpdate = isColliding;
        HandleUpdatePartColorByState();
    }

    /// <summary>
    /// Trigger callback for colliders on this object; its overlaps are counted as mesh-collider
    /// overlaps.
    /// </summary>
    void OnTriggerEnter( Collider other )
    {
        HandleTriggerEnter( other, false);
    }
    
    private void HandleBoxColliderTriggerEnter( Collider other )
    {
        // Box-to-box overlaps are not counted on enter; only non-box colliders entering the box
        // holder are.
        if (other is BoxCollider)
        {
            return;
        }
        HandleTriggerEnter(other, true);
    }
    
    /// <summary>
    /// Handles when a collider enters either this or box collider.
    /// </summary>
    /// <param name="isFromMyBoxCollider">indicates if the collider is in our boxcollider, or in our meshcollider.</param>
    void HandleTriggerEnter( Collider other, bool isFromMyBoxCollider )
    {
        // Elements drawn without a rigidbody ignore triggers.
        if( !HavingRigidBody )
        {
            return;
        }
        
        // Divided pieces report on behalf of their parent, which records the overlap in its own
        // table.
        if( _isDividedPart )
        {
            _parentElement.EnterCollision( other, isFromMyBoxCollider );
        }
        else {
            EnterCollision( other, isFromMyBoxCollider);
        }
    }

    private void OnTriggerExit( Collider other )
    {
        HandleTriggerExit(other,false);
    }
    
    private void HandleBoxColliderTriggerExit( Collider other )
    {
        HandleTriggerExit(other, true);
    }

    /// <summary>
    /// Handles when a collider exits either this or box collider.
    /// </summary>
    /// <param name="isFromMyBoxCollider">indicates if the collider is in our boxcollider, or in our meshcollider.</param>
    private void HandleTriggerExit( Collider other, bool isFromMyBoxCollider )
    {
        if( !HavingRigidBody )
        {
            return;
        }

        if( _isDividedPart )
        {
            _parentElement.ExitCollision( other, isFromMyBoxCollider );
        }
        else{
            ExitCollision( other, isFromMyBoxCollider );
        }
    }

    /// <summary>
    /// Re-raises a child's onCollision on this element, so listeners on the top element hear about
    /// every piece.
    /// </summary>
    private void OnCollisionInSubPartOrDividedPart( Collider other )
    {
        if( onCollision != null )
        {
            onCollision( other );
        }
    }

    public delegate void StateDelegate( DrawableElementStateT state );
    public StateDelegate onTriggerCollision;

    public delegate void CollisionDelegate( Collider other );
    public CollisionDelegate onCollision;

    /// <summary>
    /// Values are set explicitly and are not in declaration order; for example, Collision is 4 and
    /// ExitCollision is 3.
    /// </summary>
    public enum DrawableElementStateT
    {
        Enable = 0,
        Disable = 1,
        Collision = 4,
        ExitCollision = 3,
        Hide = 2,
        DisableWOGhost = 5,
        StabilityTest = 6,
    }

    /// <summary>
    /// Repaints without collision tint and is used when preview mode toggles. User-level sub-models
    /// recurse into non-hidden children, passing down the inherited color when a child uses code
    /// 16, and other parts repaint as Enable. Divided pieces do nothing, since their parent's
    /// recursion paints them.
    /// </summary>
    public void UpdateWOCollisionEffect( int parentColorCode )
    {
        if( this.LDrawPart.Model == null ) 
        {
			return;
		}
        
        if( !_isDividedPart )
        {
            if( this.LDrawPart.Model.IsUserLevelSubModel )
            {
                var pts = subPartToDEMap.Keys;
                foreach( var pt in pts )
                {
                    DrawableElement de = subPartToDEMap[ pt ];
                    if( de.State != DrawableElementStateT.Hide )
                    {
                        de.UpdateWOCollisionEffect( ( pt.ColorCode == 16 ) ? parentColorCode : pt.ColorCode );
                    }
                }
            }
            else
            {
                if( this.State != DrawableElementStateT.Hide )
                {
                    UpdatePartColorRecursively( DrawableElementStateT.Enable,
                                                ( this.LDrawPart.ColorCode == 16 ) ? parentColorCode : this.LDrawPart.
                                                ColorCode,
                                                this.LDrawPart.IsEnabled );
                }
            }
        }
    }

    private bool IsStartedRenderProveCoRoutine
    {
        get;
        set;
    }

    /// <summary>
    /// Requests a probe render for the next frame; calls made while a coroutine is pending only set
    /// the flag. The coroutine starts only if the object is active.
    /// </summary>
    void HandleRenderProve()
    {
        mIsNeedRednerProbe = true;
        if( IsStartedRenderProveCoRoutine ) return;

        IsStartedRenderProveCoRoutine = true;
        if( gameObject.activeSelf )
        {
            StartCoroutine( HandleRenderProve_CO() );
        }
    }

    /// <summary>
    /// Waits one frame so that several transform or state changes in the same frame lead to a
    /// single RenderProbe.
    /// </summary>
    IEnumerator HandleRenderProve_CO()
    {
        yield return null;
        IsStartedRenderProveCoRoutine = false;

        if( mIsNeedRednerProbe )
        {
            if( mReflectionProbe != null && mReflectionProbe.enabled )
            {
                mReflectionProbe.RenderProbe();
            }

            mIsNeedRednerProbe = false;
        }
    }
    
    /// <summary>
    /// Queues a repaint for LateUpdate. Divided pieces, and parts that inherit color (code 16) but
    /// are not user-level sub-models, are skipped; their parents paint them through
    /// UpdatePartColorRecursively.
    /// </summary>
    private void HandleUpdatePartColorByState()
    {
        if (this.LDrawPart.Model == null
            || (!this.LDrawPart.Model.IsUserLevelSubModel && this.LDrawPart.ColorCode == 16) 
            || _isDividedPart)
        {
            return;
        }
        _needsToUpdatePartColor = true;
    }

    private void LateUpdate()
    {
        // To prevent CurrentColor overriden by the recovering of collsion effect. 
        if ( !_needsToUpdatePartColor)
        {
            return;
        }

        _needsToUpdatePartColor = false;
        // Preview mode paints a colliding part as enabled while keeping its State at Collision.
        var state = IsPreviewMode && State == DrawableElementStateT.Collision
            ? DrawableElementStateT.Enable
            : State;
        UpdatePartColorRecursively(state, this.LDrawPart.ColorCode, this.LDrawPart.IsEnabled);
    }
    
    
    private partial class CollisionCountTable
    {
        /// <summary>
        /// Per-element overlap counts with one entry per peer, kept in a packed array that grows by
        /// doubling from 4. Entries are unordered, because removal swaps in the last entry. Clear
        /// only resets the count and leaves old entries in the array.
        /// </summary>
        private int _count;
        private CollisionCountEntry[] _entries;
        public int Count => _count;

        /// <summary>
        /// A view over the first Count entries of the current array.
        /// </summary>
        public Span<CollisionCountEntry> Entries => _entries.AsSpan(start: 0, length: _count);

        public void Clear()
        {
            _count = 0;
        }

        public bool Remove(int instanceId)
        {
            for (var i = 0; i < _count; i++)
            {
                if (_entries[i].InstanceID == instanceId)
                {
                    RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Linear search by instance id. A missing peer is appended at the end, growing the array
        /// from 4 to 8 to 16 as needed. The entry is returned by reference so callers modify it in
        /// place.
        /// </summary>
        private ref CollisionCountEntry GetOrCreateEntry(int instanceId, DrawableElement element, out int index)
        {
            for (index = 0; index < _count; index++)
            {
                if (_entries[index].InstanceID == instanceId)
                {
                    return ref _entries[index];
                }
            }

            if (_entries == null || _count == _entries.Length)
            {
                Array.Resize(ref _entries, _count == 0 ? 4 : _count * 2);
            }

            index = _count++;
            _entries[index] = new CollisionCountEntry { InstanceID = instanceId, DrawableElement = element };
            return ref _entries[index];
        }

        /// <summary>
        /// Swap-remove: the last entry overwrites the removed one, so order is not kept, and loops
        /// must check that index again.
        /// </summary>
        private void RemoveAt(int index)
        {
            _entries[index] = _entries[_count - 1];
            _count--;
        }

        /// <summary>
        /// Modifies count, creates an entry if there isn't.
        /// </summary>
        /// <param name="instanceId">The instance Id of the other element.</param>
        /// <param name="element">The other element.</param>
        /// <param name="increment">The amount of increment or decrement.</param>
        /// <param name="newCount">New count, only valid when result is true.</param>
        /// <returns>Whether the operation is valid.</returns>
        public bool TryModifyCountInMyMeshCollider(int instanceId, DrawableElement element, int increment, out int newCount)
        {
            // A decrement below zero is refused and logged. Otherwise the count changes, and the
            // entry is removed once both counts are zero. Example: mesh count 1 and box count 0
            // with increment -1 give new count 0, the entry is removed, and the call returns true.
            ref var entry = ref GetOrCreateEntry(instanceId, element, out var index);
            if (entry.CountInMyMeshCollider + increment < 0)
            {
                Debug.LogError("Trying to make collision count negative.", element);

                newCount = 0;
                return false;
            }
            
            entry.CountInMyMeshCollider += increment;
            newCount = entry.CountInMyMeshCollider;
            if (entry.IsEmpty)
            {
                RemoveAt(index);
            }

            return true;
        }
        
        /// <summary>
        /// Modifies count, creates an entry if there isn't.
        /// </summary>
        /// <param name="instanceId">The instance Id of the other element.</param>
        /// <param name="element">The other element.</param>
        /// <param name="increment">The amount of increment or decrement.</param>
        /// <param name="newCount">New count, only valid when result is true.</param>
        /// <returns>Whether the operation is valid.</returns>
        public bool TryModifyCountInMyBoxColliders(int instanceId, DrawableElement element, int increment, out int newCount)
        {
            // Same as the mesh version, but for the box collider count.
            ref var entry = ref GetOrCreateEntry(instanceId, element, out var index);
            if (entry.CountInMyBoxColliders + increment < 0)
            {
                Debug.LogError("Trying to make collision count negative.", element);

                newCount = 0;
                return false;
            }

            entry.CountInMyBoxColliders += increment;
            newCount = entry.CountInMyBoxColliders;
            if (entry.IsEmpty)
            {
                RemoveAt(index);
            }

            return true;
        }

        /// <summary>
        /// Zeroes the box count for one peer, removing the entry if its mesh count is also zero;
        /// returns whether the peer was found.
        /// </summary>
        public bool ClearCountInMyBoxColliders(int instanceId)
        {
            for (int i = 0; i < _count; i++)
            {
                ref var entry = ref _entries[i];
                if (entry.InstanceID != instanceId)
                {
                    continue;
                }

                entry.CountInMyBoxColliders = 0;
                if (entry.IsEmpty)
                {
                    RemoveAt(i);
                }

                return true;
            }

            return false;
        }
    
        public void ClearAllCountsInMyBoxColliders()
        {
            for (int i = 0; i < _count; i++)
            {
                ref var entry = ref _entries[i];
                entry.CountInMyBoxColliders = 0;
                if (entry.IsEmpty)
                {
                    // i-- makes the loop revisit this index, which now holds the swapped-in last
                    // entry.
                    RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Zeroes the mesh count for one peer, removing the entry if its box count is also zero;
        /// returns whether the peer was found.
        /// </summary>
        public bool ClearCountInMyMeshCollider(int instanceId)
        {
            for (int i = 0; i < _count; i++)
            {
                ref var entry = ref _entries[i];
                if (entry.InstanceID != instanceId)
                {
                    continue;
                }

                entry.CountInMyMeshCollider = 0;
                if (entry.IsEmpty)
                {
                    RemoveAt(i);
                }

                return true;
            }

            return false;
        }
        
        public void ClearAllCountsInMyMeshCollider()
        {
            for (int i = 0; i < _count; i++)
            {
                ref var entry = ref _entries[i];
                entry.CountInMyMeshCollider = 0;
                if (entry.IsEmpty)
                {
                    // As in the box version, the index is revisited because RemoveAt moved the
                    // last entry here.
                    RemoveAt(i--);
                }
            }
        }
    }

    /// <summary>
    /// Counts for one peer: how many of its colliders are inside this element's mesh colliders and
    /// how many inside its box colliders. The DrawableElement reference lets the clear operations
    /// notify that peer.
    /// </summary>
    private struct CollisionCountEntry
    {
        public int InstanceID;
        public int CountInMyMeshCollider;
        public int CountInMyBoxColliders;
        public DrawableElement DrawableElement;

        /// <summary>
        /// The table removes an entry as soon as both counts are zero.
        /// </summary>
        public bool IsEmpty => CountInMyMeshCollider == 0 && CountInMyBoxColliders == 0;
    }
}

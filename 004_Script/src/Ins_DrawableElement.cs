/*
 * Draws one LDraw part as Unity meshes, picks its materials from its colour code, and keeps the
 * drawing in step with later changes to the part. draw, called directly or through a parent's
 * drawSubPart, stores the part, subscribes to its events, creates a child element per sub-part,
 * and assigns face, colored-face and edge meshes and materials, including the "_Low" copies.
 * Materials come from static caches keyed by colour code, and ClearCachedColorMap empties them
 * when IsForInsMode or UseCMYKColor changes. HandleCurrentStepChanged maps the part's step to an
 * Enable, Hide or Disable state, UpdateEnableState applies it, and updatePartColorRecursively
 * repaints the child tree for that state.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Script.StudioZenject;
using Script.StudioZenject.Signals;
using Zenject;

public class Ins_DrawableElement : MonoBehaviour
{
    /// <summary>
    /// Static and shared by every element. It selects between the "Materials/Ins/..." and
    /// "Materials/..." resource paths in all the material getters below.
    /// </summary>
    private static bool m_IsForInsMode = false;
    /// <summary>
    /// Every set clears the cached materials, even when the value is unchanged, so the next lookup
    /// loads them again from the path for the new mode.
    /// </summary>
    public static bool IsForInsMode
    {
        get { return m_IsForInsMode; }
        set
        {
            m_IsForInsMode = value;
            ClearCachedColorMap();
        }
    }

    static bool m_UseCMYKColor = false;
    /// <summary>
    /// Reads true only while IsForInsMode is also true, so turning Ins mode off disables CMYK
    /// colours without touching the stored flag.
    /// </summary>
    public static bool UseCMYKColor
    {
        get { return m_UseCMYKColor && IsForInsMode; }
        set
        {
            // A repeated set returns here, so the caches are kept and no signal is fired.
            if (m_UseCMYKColor == value)
            {
                return;
            }
            m_UseCMYKColor = value;
            ClearCachedColorMap();

            // Off the main thread the caches are still cleared, but ColorMapChangedSignal is not
            // fired.
            if (!GameWorld.IsMainThread)
            {
                return;
            }
            // The SignalBus is resolved from the project-wide Zenject container on each change,
            // and listeners get a fresh ColorMapChangedSignal.
            var signalBus = ProjectContext.Instance.Container.Resolve<SignalBus>();
            signalBus.Fire<ColorMapChangedSignal>(new ColorMapChangedSignal());
        }
    }

    /// <summary>
    /// Copied to every child in drawSubPart. It selects the prefab, whether hide events are
    /// subscribed, whether colliders are set up in draw, and whether edge layers are changed.
    /// </summary>
    public bool IsForStepEditor = true;

    private GameObject colliderGO;

    /// <summary>
    /// Frame stamp set in Start and again in OnModelModified.
    /// </summary>
    public int createdFrame;

    /// <summary>
    /// Backing field for State. updatePartColorRecursively overwrites it for each element it
    /// visits, and UpdateEnableState compares against it to skip repeated transitions.
    /// </summary>
    DrawableElement.DrawableElementStateT m_State;
    public DrawableElement.DrawableElementStateT State
    {
        get
        {
            return m_State;
        }
        set
        {
            m_State = value;
        }
    }
    /// <summary>
    /// Lazily found "coloredFace" renderer, cached by SetHighlight.
    /// </summary>
    private MeshRenderer mColoredMeshRenderer;
    /// <summary>
    /// Gets the face mesh in draw when this element is for the step editor and added to the game
    /// world; stays untouched while null.
    /// </summary>
    public MeshCollider meshCollider = null;

    /// <summary>
    /// Meshes taken from the part's model in draw and reused to fill the collider.
    /// </summary>
    private Mesh meshForColoredFace;
    private Mesh meshForEdge;
    private Mesh meshForFace;

    /// <summary>
    /// mMeshRenderer is the cached "face" renderer that SetHighlight toggles.
    /// </summary>
    private MeshRenderer mMeshRenderer;
    private MeshRenderer mMeshRenderer_LOD1;

    /// <summary>
    /// Prefabs loaded once from Resources and shared by all instances; drawSubPart picks one of the
    /// three per call.
    /// </summary>
    private static GameObject partPrefabForRender = null;
    private static GameObject partPrefabForStepEditor = null;
    private static GameObject partPrefabForStepPreview = null;
    /// <summary>
    /// The part this element draws, set by draw and read by nearly every other method.
    /// </summary>
    private LDrawPart part = null;
    /// <summary>
    /// Child elements keyed by their LDraw sub-part. Filled by drawSubPart, cleared at the start of
    /// draw, and synced with the sub-model by OnModelModified.
    /// </summary>
    public Dictionary<LDrawPart, Ins_DrawableElement> subPartToDEMap = new Dictionary<LDrawPart, Ins_DrawableElement>();
    /// <summary>
    /// Shared per-colour material cache for getMaterialByColorCode. A key is added once, and the
    /// entry lives until ClearCachedColorMap.
    /// </summary>
    static Dictionary<int, UnityEngine.Material> materialMap = new Dictionary<int, Material>();
    /// <summary>
    /// Separate cache used by getMaterialForRenderTexture when rendering quality is 3 or lower.
    /// </summary>
    static Dictionary<int, UnityEngine.Material> extraMaterialMapForRenderTexture = new Dictionary<int, Material>();

    /// <summary>
    /// A stored static flag with a plain getter and setter.
    /// </summary>
    private static bool isCollisionColorChange = true;
    public static bool IsCollisionColorChange
    {
        get
        {
            return isCollisionColorChange;
        }

        set
        {
            isCollisionColorChange = value;
        }
    }

    static UnityEngine.Material mMaterialEdgeForSelectingBrick = null;
    /// <summary>
    /// Created once and never reset by ClearCachedColorMap, so it keeps the non-Ins resource and
    /// its red colour across mode changes.
    /// </summary>
    public static Material EdgeMaterialForSelectingBrick
    {
        get
        {
            if (mMaterialEdgeForSelectingBrick == null)
            {
                mMaterialEdgeForSelectingBrick = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForEdge")) as Material;
                mMaterialEdgeForSelectingBrick.color = ColorLibrary.Instance.Red;
            }
            return mMaterialEdgeForSelectingBrick;
        }
    }

    static UnityEngine.Material mMaterialEdge = null;
    /// <summary>
    /// Cached edge material for opaque categories. The resource path depends on IsForInsMode at the
    /// moment of the first read after a cache clear.
    /// </summary>
    public static Material EdgeMaterial
    {
        get
        {
            if (mMaterialEdge == null)
            {
                if (IsForInsMode)
                {
                    mMaterialEdge = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForEdge")) as Material;
                }
                else
                {
                    mMaterialEdge = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForEdge")) as Material;
                }

                mMaterialEdge.color = ColorLibrary.Instance.DefaultEdgeColor;
            }
            return mMaterialEdge;
        }
    }

    static UnityEngine.Material mMaterialEdgeForBlack = null;
    /// <summary>
    /// Edge material that getMaterialForEdge uses only for colour code 0 in opaque categories.
    /// </summary>
    public static Material EdgeMaterialForBlack
    {
        get
        {
            if (mMaterialEdgeForBlack == null)
            {
                if (IsForInsMode)
                {
                    mMaterialEdgeForBlack = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForEdge")) as Material;
                    // In Ins mode the colour is a fixed grey of 0.5 per channel with 0.35 alpha,
                    // not a ColorLibrary colour.
                    mMaterialEdgeForBlack.color = new Color(0.5f, 0.5f, 0.5f, 0.35f);
                }
                else
                {
                    mMaterialEdgeForBlack = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForEdge")) as Material;
                    mMaterialEdgeForBlack.color = ColorLibrary.Instance.DefaultEdgeColorForBlack;
                }

            }
            return mMaterialEdgeForBlack;
        }
    }

    static UnityEngine.Material mMaterialDisableEdge = null;
    /// <summary>
    /// Disabled-state edge material. It is not instantiated, so the colour is written to the loaded
    /// resource material itself. ClearCachedColorMap does not reset it, and it has no Ins variant.
    /// </summary>
    static UnityEngine.Material DisableEdgeMaterial
    {
        get
        {
            if (mMaterialDisableEdge == null)
            {
                mMaterialDisableEdge = Resources.Load("Materials/MaterialForDisableEdge") as Material;
                mMaterialDisableEdge.color = ColorLibrary.Instance.DefaultDisableEdgeColor;
            }
            return mMaterialDisableEdge;
        }
    }

    static UnityEngine.Material mMaterialTransparentEdge = null;
    /// <summary>
    /// Cached edge material used for the transparent-like categories. updatePartColorRecursively
    /// and draw compare against this instance by reference to choose the edge layer.
    /// </summary>
    public static UnityEngine.Material TransparentEdgeMaterial
    {
        get
        {
            if (mMaterialTransparentEdge == null)
            {
                if (IsForInsMode)
                {
                    mMaterialTransparentEdge = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForTransparentEdge")) as Material;
                }
                else
                {
                    mMaterialTransparentEdge = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForTransparentEdge")) as Material;
                }

                mMaterialTransparentEdge.color = ColorLibrary.Instance.DefaultInsTransparentEdgeColor;
            }

            return mMaterialTransparentEdge;
        }
    }

    static UnityEngine.Material mMaterialDisable = null;
    /// <summary>
    /// Face material for the Disable and Collision states, shared by every element and every LOD
    /// renderer.
    /// </summary>
    static UnityEngine.Material DefaultDisableMaterial
    {
        get
        {
            if (mMaterialDisable == null)
            {
                if (IsForInsMode)
                {
                    mMaterialDisable = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForDisable")) as Material;
                }
                else
                {
                    mMaterialDisable = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForDisable")) as Material;
                }

                mMaterialDisable.color = ColorLibrary.Instance.DefaultDisableColor;
            }
            return mMaterialDisable;
        }
    }

    static UnityEngine.Material mMaterialCollision = null;
    /// <summary>
    /// Cached and coloured with ColorForCollision. Nothing in this class reads it.
    /// </summary>
    static UnityEngine.Material DefaultCollisionMaterial
    {
        get
        {
            if (mMaterialCollision == null)
            {
                if (IsForInsMode)
                {
                    mMaterialCollision = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForSolid")) as Material;
                }
                else
                {
                    mMaterialCollision = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForSolid")) as Material;
                }

                mMaterialCollision.color = ColorLibrary.Instance.ColorForCollision;
            }

            return mMaterialCollision;
        }
    }

    static UnityEngine.Material mMaterialColoredVertex = null;
    /// <summary>
    /// Shared material for every colored-face renderer. It gets no colour here, unlike the other
    /// cached materials.
    /// </summary>
    static UnityEngine.Material DefaultColoredVertexMaterial
    {
        get
        {
            if (mMaterialColoredVertex == null)
            {
                if (IsForInsMode)
                {
                    mMaterialColoredVertex = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForColoredVertex")) as Material;
                }
                else
                {
                    mMaterialColoredVertex = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForColoredVertex")) as Material;
                }

            }

            return mMaterialColoredVertex;
        }
    }

    /// <summary>
    /// Each read instantiates a new copy of the resource. The getters from here to
    /// SpeckleMaterialCopper are meant to be reached through the per-colour caches, which call them
    /// once per colour code.
    /// </summary>
    public Material SolidMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                Material SolidMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForSolid")) as Material;
                return SolidMaterial;
            }
            else
            {
                Material SolidMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForSolid")) as Material;
                return SolidMaterial;
            }
        }
    }

    /// <summary>
    /// Chrome uses the "MaterialForInsChrome" resource name in both modes; only the folder differs.
    /// </summary>
    public Material ChromeMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                Material ChromeMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForInsChrome")) as Material;
                return ChromeMaterial;
            }
            else
            {
                Material ChromeMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForInsChrome")) as Material;
                return ChromeMaterial;
            }
        }
    }

    public Material TransparentMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                Material TransparentMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForTransparent")) as Material;
                return TransparentMaterial;
            }
            else
            {
                Material TransparentMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForTransparent")) as Material;
                return TransparentMaterial;
            }
        }
    }

    public Material PearlMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                Material PearlMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForPearl")) as Material;
                return PearlMaterial;
            }
            else
            {
                Material PearlMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForPearl")) as Material;
                return PearlMaterial;
            }
        }
    }

    public Material MetallicMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                Material MetallicMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForInsMetal")) as Material;
                return MetallicMaterial;
            }
            else
            {
                Material MetallicMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForInsMetal")) as Material;
                return MetallicMaterial;
            }
        }
    }

    public Material RubberMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                Material RubberMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForRubber")) as Material;
                return RubberMaterial;
            }
            else
            {
                Material RubberMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForRubber")) as Material;
                return RubberMaterial;
            }
        }
    }

    public Material RubberTransMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                Material RubberTransMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForRubberTrans")) as Material;
                return RubberTransMaterial;
            }
            else
            {
                Material RubberTransMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForRubberTrans")) as Material;
                return RubberTransMaterial;
            }
        }
    }

    public Material SatinMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                Material SatinMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForSatin")) as Material;
                return SatinMaterial;
            }
            else
            {
                Material SatinMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForSatin")) as Material;
                return SatinMaterial;
            }
        }
    }

    /// <summary>
    /// Milky loads the same transparent resource as TransparentMaterial, but as its own instance,
    /// so it gets its own colour in the cache.
    /// </summary>
    public Material MilkyMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                Material MilkyMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForTransparent")) as Material;
                return MilkyMaterial;
            }
            else
            {
                Material MilkyMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForTransparent")) as Material;
                return MilkyMaterial;
            }
        }
    }

    public Material GlitterMaterial
    {
        get
        {
            if (IsForInsMode)
            {
                Material GlitterMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForGlitter")) as Material;
                return GlitterMaterial;
            }
            else
            {
                Material GlitterMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForGlitter")) as Material;
                return GlitterMaterial;
            }
        }
    }

    /// <summary>
    /// The speckle getters are selected by colour code inside the Speckle category of the two
    /// material lookups.
    /// </summary>
    public Material SpeckleMaterialGold
    {
        get
        {
            if (IsForInsMode)
            {
                Material SpeckleMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForSpeckleGold")) as Material;
                return SpeckleMaterial;
            }
            else
            {
                Material SpeckleMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForSpeckleGold")) as Material;
                return SpeckleMaterial;
            }
        }
    }

    public Material SpeckleMaterialSilver
    {
        get
        {
            if (IsForInsMode)
            {
                Material SpeckleMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForSpeckleSilver")) as Material;
                return SpeckleMaterial;
            }
            else
            {
                Material SpeckleMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForSpeckleSilver")) as Material;
                return SpeckleMaterial;
            }
        }
    }

    public Material SpeckleMaterialCopper
    {
        get
        {
            if (IsForInsMode)
            {
                Material SpeckleMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/Ins/MaterialForSpeckleCopper")) as Material;
                return SpeckleMaterial;
            }
            else
            {
                Material SpeckleMaterial = UnityEngine.Object.Instantiate(Resources.Load("Materials/MaterialForSpeckleCopper")) as Material;
                return SpeckleMaterial;
            }
        }
    }

    /// <summary>
    /// Read-only view of the part stored by draw.
    /// </summary>
    public LDrawPart LDrawPart
    {
        get
        {
            return part;
        }
    }

    /// <summary>
    /// Set to true in OnDestroy.
    /// </summary>
    public bool IsDestroyed { get; set; }

    /// <summary>
    /// Drops both per-colour maps and the mode-dependent edge, disable, collision and
    /// colored-vertex materials, so the next read reloads them with the current IsForInsMode and
    /// UseCMYKColor. The selecting-brick and disable-edge materials are kept.
    /// </summary>
    public static void ClearCachedColorMap()
    {
        materialMap.Clear();
        extraMaterialMapForRenderTexture.Clear();
        mMaterialDisable = null;
        mMaterialCollision = null;
        mMaterialColoredVertex = null;
        mMaterialEdge = null;
        mMaterialEdgeForBlack = null;
        mMaterialTransparentEdge = null;
    }

    /// <summary>
    /// Picks the face material for a colour code in priority order: the model's atlas, wrapping the
    /// per-colour material; then the render-texture cache at quality 3 or below; otherwise the
    /// plain per-colour cache.
    /// </summary>
    public Material getMaterial(int colorCode)
    {
        if (part != null && part.Model != null && part.Model.Atlas != null)
        {
            return part.Model.Atlas.GetMaterialForIns(colorCode, getMaterialByColorCode(colorCode));
        }
        else if (Preferences.Instance.Appearance.RenderingQuality.Value <= 3)
        {
            // The quality value is read on each call, so changing the preference switches caches
            // for later lookups without clearing either.
            return getMaterialForRenderTexture(colorCode);
        }
        else
        {
            return getMaterialByColorCode(colorCode);
        }
    }

    /// <summary>
    /// Returns the cached material for a colour code, or builds one from the colour's category and
    /// caches it. The colour is set only on first creation, so later lookups return the same
    /// instance unchanged.
    /// </summary>
    public Material getMaterialByColorCode(int colorCode)
    {
        Material material = null;
        bool isNew = false;
        // A cache hit leaves material non-null, so every category branch below keeps it.
        if (!materialMap.TryGetValue(colorCode, out material))
        {
            material = null;
            isNew = true;
        }

        // Colour codes unknown to ColorLibrary fall to the solid material.
        StudioColor slColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        if (slColor != null)
        {
            // The category index picks the material family. For example, a category at index 1
            // gets TransparentMaterial, and index 8 depends on the colour's alpha.
            switch (ColorLibrary.Instance.IndexOfCategoryName(slColor.CategoryName))
            {
                case 0: //solid
                    if (material == null)
                    {
                        material = SolidMaterial;
                    }

                    break;
                case 1: //transparent
                    if (material == null)
                    {
                        material = TransparentMaterial;
                    }

                    break;
                case 2: //chrome
                    if (material == null)
                    {
                        material = ChromeMaterial;
                    }

                    break;
                case 3: //Pearl
                    if (material == null)
                    {
                        material = PearlMaterial;
                    }

                    break;
                case 4: //Metallic
                    if (material == null)
                    {
                        material = MetallicMaterial;
                    }

                    break;
                case 5: //Milky
                    if (material == null)
                    {
                        material = MilkyMaterial;
                    }

                    break;
                case 6: //Glitter
                    if (material == null)
                    {
                        material = GlitterMaterial;
                    }

                    break;
                case 7: //Speckle
                    // Within Speckle, code 133 gets the gold material, code 75 copper, and any
                    // other code silver.
                    if (colorCode == 133)
                    {
                        if (material == null)
                        {
                            material = SpeckleMaterialGold;
                        }
                    }
                    else if (colorCode == 75)
                    {
                        if (material == null)
                        {
                            material = SpeckleMaterialCopper;
                        }
                    }
                    else
                    {
                        if (material == null)
                        {
                            material = SpeckleMaterialSilver;
                        }
                    }

                    break;
                case 8: //Rubber
                    if (material == null)
                    {
                        // Rubber colours with alpha below 1 get the translucent rubber material.
                        material = slColor.Alpha < 1f ?
                            RubberTransMaterial :
                            RubberMaterial;
                    }

                    break;
                case 9: //Satin
                    if (material == null)
                    {
                        material = SatinMaterial;
                    }

                    break;
            }
        }
        else
        {
            // Reached for colour codes that ColorLibrary does not know.
            if (material == null)
            {
                material = SolidMaterial;
            }
        }

        // Only a newly built material is tinted and stored, so the Ins colour (CMYK when
        // UseCMYKColor holds) is applied once per colour code until the cache is cleared.
        if (isNew)
        {
            material.color = ColorLibrary.Instance.GetInsColorForLDrawCode(colorCode, UseCMYKColor);
            materialMap.Add(colorCode, material);
        }

        return material;
    }

    /// <summary>
    /// Variant used at low rendering quality. It reuses a material already in materialMap if one
    /// exists, and forces chrome and metallic colours onto a fresh solid material, then caches the
    /// result in extraMaterialMapForRenderTexture.
    /// </summary>
    public Material getMaterialForRenderTexture(int colorCode)
    {
        Material material = null;
        bool isNew = false;
        // On a miss here, the same colour's entry in materialMap is taken as the starting
        // material, so both maps can then hold one instance whose colour is set again below.
        if (!extraMaterialMapForRenderTexture.TryGetValue(colorCode, out material))
        {
            material = null;
            isNew = true;

            if (!materialMap.TryGetValue(colorCode, out material))
            {
                material = null;
            }
        }
        else
        {
            // A hit in the render-texture cache returns at once, without looking at the category.
            return material;
        }

        StudioColor slColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        if (slColor != null)
        {
            switch (ColorLibrary.Instance.IndexOfCategoryName(slColor.CategoryName))
            {
                case 0: //solid
                    if (material == null)
                    {
                        material = SolidMaterial;
                    }

                    break;
                case 1: //transparent
                    if (material == null)
                    {
                        material = TransparentMaterial;
                    }

                    break;
                case 2: //chrome
                    // Chrome and metallic replace even a material taken from materialMap with a
                    // new solid instance.
                    material = SolidMaterial;
                    break;
                case 3: //Pearl
                    if (material == null)
                    {
                        material = PearlMaterial;
                    }

                    break;
                case 4: //Metallic
                    material = SolidMaterial;
                    break;
                case 5: //Milky
                    if (material == null)
                    {
                        material = MilkyMaterial;
                    }

                    break;
                case 6: //Glitter
                    if (material == null)
                    {
                        material = GlitterMaterial;
                    }

                    break;
                case 7: //Speckle
                    if (colorCode == 133)
                    {
                        if (material == null)
                        {
                            material = SpeckleMaterialGold;
                        }
                    }
                    else if (colorCode == 75)
                    {
                        if (material == null)
                        {
                            material = SpeckleMaterialCopper;
                        }
                    }
                    else
                    {
                        if (material == null)
                        {
                            material = SpeckleMaterialSilver;
                        }
                    }

                    break;
                case 8: //Rubber
                    if (material == null)
                    {
                        material = slColor.Alpha < 1f ?
                            RubberTransMaterial :
                            RubberMaterial;
                    }

                    break;
                case 9: //Satin
                    if (material == null)
                    {
                        material = SatinMaterial;
                    }

                    break;
            }
        }
        else
        {
            if (material == null)
            {
                material = SolidMaterial;
            }
        }

        // isNew is true for every path that reaches this point, because cache hits returned early.
        if (isNew)
        {
            material.color = ColorLibrary.Instance.GetInsColorForLDrawCode(colorCode, UseCMYKColor);
            extraMaterialMapForRenderTexture.Add(colorCode, material);
        }

        return material;
    }

    /// <summary>
    /// One shared colored-vertex material, independent of the colour code.
    /// </summary>
    public Material getMaterialForColoredFace()
    {
        return DefaultColoredVertexMaterial;
    }

    /// <summary>
    /// Chooses the edge material from the colour's category. Opaque families share EdgeMaterial,
    /// with colour 0 using the black variant, and transparent-like families share
    /// TransparentEdgeMaterial. Nothing is cached per colour here.
    /// </summary>
    public Material getMaterialForEdge(int colorCode)
    {
        Material material = null;
        StudioColor slColor = ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode);
        if (slColor != null)
        {
            switch (ColorLibrary.Instance.IndexOfCategoryName(slColor.CategoryName))
            {
                case 0: //solid
                case 2: //chrome
                case 3: //Pearl
                case 4: //Metallic
                case 7: //Speckle
                case 8: //Rubber
                    // Colour code 0 is the only code that gets EdgeMaterialForBlack.
                    if (colorCode == 0)
                    {
                        material = EdgeMaterialForBlack;
                    }
                    else
                    {
                        material = EdgeMaterial;
                    }

                    break;
                case 1: //transparent
                case 5: //Milky
                case 6: //Glitter
                case 9: //Satin
                    // Transparent, milky, glitter and satin edges all share one transparent edge
                    // instance.
                    material = TransparentEdgeMaterial;
                    break;
            }
        }
        else
        {
            // Unknown colour codes get the default edge material.
            if (material == null)
            {
                material = EdgeMaterial;
            }
        }

        return material;
    }

    /// <summary>
    /// Instantiates a child prefab for one sub-part, parents it under this element, registers its
    /// Ins_DrawableElement in subPartToDEMap, draws it with the given colour, and then applies the
    /// sub-part's local transform.
    /// </summary>
    public void drawSubPart(LDrawPart subPart, bool isDividedPart, int colorCode, bool addToGameWorld, bool drawEdge)
    {
        GameObject subPartGO = null;

        // Prefab choice: while a GameWorld exists, the render prefab; otherwise the step-editor or
        // step-preview prefab, depending on IsForStepEditor. Each is loaded from Resources once
        // and cached in a static field.
        if (GameWorld.Current != null)
        {
            if (partPrefabForRender == null)
            {
                partPrefabForRender = Resources.Load("PartForRender") as GameObject;
            }
            subPartGO = UnityEngine.Object.Instantiate(partPrefabForRender) as GameObject;
        }
        else if (IsForStepEditor)
        {
            if (partPrefabForStepEditor == null)
            {
                partPrefabForStepEditor = Resources.Load("InstructionMaker/PartForRenderStep") as GameObject;
            }
            subPartGO = UnityEngine.Object.Instantiate(partPrefabForStepEditor) as GameObject;
        }
        else
        {
            if (partPrefabForStepPreview == null)
            {
                partPrefabForStepPreview = Resources.Load("InstructionMaker/PartForRenderStepPreview") as GameObject;
            }
            subPartGO = UnityEngine.Object.Instantiate(partPrefabForStepPreview) as GameObject;
        }

        // The object is named after the part and its resolved colour code, for example
        // "3001.dat_4" for part "3001.dat" drawn in colour 4.
        subPartGO.transform.name = subPart.PartName + "_" + colorCode.ToString();

        subPartGO.transform.SetParent(transform);
        subPartGO.layer = gameObject.layer;

        // The child inherits this element's editor flag and state before draw runs, because draw
        // and its step handling read them.
        Ins_DrawableElement subDE = subPartGO.GetComponent<Ins_DrawableElement>();
        subDE.IsForStepEditor = IsForStepEditor;
        subDE.State = State;
        // An existing entry for the same sub-part is overwritten, not duplicated.
        subPartToDEMap[subPart] = subDE;

        // The edge transform is passed as null only when the part is neither added to the game
        // world nor drawn with edges, so draw skips the edge meshes.
        if (!addToGameWorld && !drawEdge)
        {
            subDE.draw(subPart, colorCode, subPartGO.transform.Find(
                "face"), subPartGO.transform.Find("coloredFace"), null, addToGameWorld, isDividedPart);
        }
        else
        {
            subDE.draw(subPart, colorCode, subPartGO.transform.
                Find("face"), subPartGO.transform.Find("coloredFace"), subPartGO.
                transform.Find("edge"), addToGameWorld, isDividedPart);
        }

        // Applied after draw, so the sub-part's scale, position and rotation are relative to this
        // element's transform.
        subPartGO.transform.localScale = subPart.Scale;
        subPartGO.transform.localPosition = subPart.Position;
        subPartGO.transform.localRotation = subPart.Rotation;
    }

    /// <summary>
    /// Subscribed to the part's TransformChanged in draw. It copies the part's position, rotation
    /// and scale onto the local transform.
    /// </summary>
    public void OnUpdatePartTransform()
    {
        OnUpdatePartTransform_private();
    }
    private void OnUpdatePartTransform_private()
    {
        transform.localPosition = part.Position;
        transform.localRotation = part.Rotation;
        transform.localScale = part.Scale;
    }

    /// <summary>
    /// Subscribed to onHideChanged only outside the step editor. It mirrors the part's IsHided flag
    /// onto the GameObject's active state.
    /// </summary>
    public void OnUpdatePartHide()
    {
        if (part.IsHided)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Resyncs child elements with the sub-model after it is edited. It adds drawings for new
    /// sub-parts and destroys those for parts that have been removed. Colour 16 is resolved to the
    /// parent colour for drawing only, so the part's stored code is kept.
    /// </summary>
    public void OnModelModified(LDrawPart part)
    {
        // The frame stamp is refreshed each time the sub-model is resynced.
        createdFrame = Time.frameCount;
        // Collects every sub-part that still exists, so stale map entries can be found afterwards.
        HashSet<LDrawPart> lDParts = new HashSet<LDrawPart>();
        foreach (LDrawStep lStep in part.Model.Steps)
        {
            foreach (LDrawPrimitive p in lStep.SubPrimitives)
            {
                if (p is LDrawPart)
                {
                    LDrawPart lPart = p as LDrawPart;

                    //在準備直接呈現色彩(而不是systemcode-16)時, 如果發現系統色彩是16, 意味著該零件的顏色應與父集的顏色相同
                    int subPartColor = lPart.ColorCode;
                    if (subPartColor == 16)
                    {
                        subPartColor = part.ColorCode;
                    }

                    lDParts.Add(lPart);

                    // Only sub-parts without a child element are drawn, so existing children keep
                    // their objects and materials.
                    if (!subPartToDEMap.ContainsKey(lPart))
                    {
                        drawSubPart(lPart, !part.Model.IsRenderedAsSubModel, subPartColor, true, Preferences.Instance.Appearance.OutlineEdge.Value);
                    }
                }
            }
        }

        // Removal takes two passes because the dictionary cannot be changed while its Keys are
        // being enumerated.
        HashSet<LDrawPart> removeSet = new HashSet<LDrawPart>();
        foreach (LDrawPart lPart in subPartToDEMap.Keys)
        {
            if (!lDParts.Contains(lPart))
            {
                // DestroyImmediate removes the child object at once rather than at the end of the
                // frame.
                DestroyImmediate(subPartToDEMap[lPart].gameObject);
                removeSet.Add(lPart);
            }
        }

        foreach (LDrawPart lPart in removeSet)
        {
            subPartToDEMap.Remove(lPart);
        }
    }

    /// <summary>
    /// Moves this element to the requested state, toggling activity and repainting through
    /// updatePartColorRecursively. A call that finds the element already in the target state
    /// returns before the loop at the end, so children are not visited.
    /// </summary>
    public void UpdateEnableState(DrawableElement.DrawableElementStateT parentState = DrawableElement.DrawableElementStateT.Enable, List<LDrawPart> editingPartTree = null)
    {
        // Elements that have not been drawn have no part and are ignored.
        if (part == null) return;

        // Enable reactivates the object and repaints with normal materials. Divided models change
        // state only and skip the repaint.
        if (parentState == DrawableElement.DrawableElementStateT.Enable)
        {
            if (State == DrawableElement.DrawableElementStateT.Enable)
            {
                return;
            }
            else
            {
                State = DrawableElement.DrawableElementStateT.Enable;

                if (!gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }

                if (!part.Model.isDividedModel)
                {
                    updatePartColorRecursively(transform, State, part.ColorCode, true);
                }
            }
        }
        else if (parentState == DrawableElement.DrawableElementStateT.Hide)
        {
            if (State == DrawableElement.DrawableElementStateT.Hide)
            {
                return;
            }
            else
            {
                State = DrawableElement.DrawableElementStateT.Hide;

                // Hide deactivates the object unless its model is divided. The materials are kept.
                if (gameObject.activeSelf && !part.Model.isDividedModel)
                {
                    gameObject.SetActive(false);
                }
            }
        }
        else if (parentState == DrawableElement.DrawableElementStateT.DisableWOGhost)
        {
            // In the step editor, DisableWOGhost is applied again even when already set, so
            // colliders and materials are refreshed.
            if (State == DrawableElement.DrawableElementStateT.DisableWOGhost &&
                !IsForStepEditor)
            {
                return;
            }
            else
            {
                if (!gameObject.activeSelf && !part.Model.isDividedModel)
                {
                    gameObject.SetActive(true);
                }

                State = DrawableElement.DrawableElementStateT.DisableWOGhost;
                if (!part.Model.isDividedModel)
                {
                    updatePartColorRecursively(transform, State, part.ColorCode, false);
                }
            }
        }
        else
        {
            // Disable, and any other state passed in, falls here and always ends as Disable.
            if (State == DrawableElement.DrawableElementStateT.Disable)
            {
                return;
            }
            else
            {
                if (!gameObject.activeSelf && !part.Model.isDividedModel)
                {
                    gameObject.SetActive(true);
                }

                State = DrawableElement.DrawableElementStateT.Disable;
                if (!part.Model.isDividedModel)
                {
                    updatePartColorRecursively(transform, State, part.ColorCode, false);
                }
            }
        }

        // Only children whose model is divided receive the same parent state. Other children were
        // already repainted by updatePartColorRecursively.
        foreach (KeyValuePair<LDrawPart, Ins_DrawableElement> p in subPartToDEMap)
        {
            if (p.Key.Model.isDividedModel)
            {
                (p.Value as Ins_DrawableElement).UpdateEnableState(parentState, editingPartTree);
            }
        }
    }

    /// <summary>
    /// Repaints the element on trans, and then each descendant through subPartToDEMap, for one
    /// state. Colour 16 resolves to the parent colour at each level, and the resolved code is
    /// passed down, so nested 16s inherit transitively. It returns true in every path shown.
    /// </summary>
    private bool updatePartColorRecursively(Transform trans, DrawableElement.DrawableElementStateT state,
        int parentColor, bool isEnabled)
    {
        // Sets State on the element the method is called on; the recursion calls it on each child,
        // so each child stores the state too.
        State = state;
        bool go_on = true;
        Ins_DrawableElement insDE = trans.GetComponent<Ins_DrawableElement>();

        Transform faceTrans = trans.Find("face");
        Transform faceTrans_LOD1 = trans.Find("face_Low");
        Transform coloredFaceTrans = trans.Find("coloredFace");
        Transform coloredFaceTrans_LOD1 = trans.Find("coloredFace_Low");
        Transform edgeTrans = trans.Find("edge");
        Transform edgeTrans_LOD1 = trans.Find("edge_Low");

        // The renderer lookups above use the fixed child names "face", "coloredFace" and "edge",
        // plus their "_Low" copies. Any that are missing are skipped below.
        LDrawPart focusPart = insDE.part as LDrawPart;
        int colorCode = focusPart.ColorCode;
        if (colorCode == 16)
        {
            colorCode = parentColor;
        }
        MeshCollider[] collidersOnSelf = trans.GetComponents<MeshCollider>();

        if (focusPart == null) return true;

        // Colliders are switched on first for unselected parts, unless the state is
        // DisableWOGhost. Disable and DisableWOGhost then switch them off, while Collision leaves
        // them on.
        if (collidersOnSelf != null && !focusPart.IsSelected &&
            state != DrawableElement.DrawableElementStateT.DisableWOGhost)
        {
            foreach (MeshCollider collider in collidersOnSelf)
            {
                collider.enabled = true;
            }
        }

        switch (state)
        {
            case DrawableElement.DrawableElementStateT.Enable:
            case DrawableElement.DrawableElementStateT.ExitCollision:
            case DrawableElement.DrawableElementStateT.DisableWOGhost:
                if (state == DrawableElement.DrawableElementStateT.DisableWOGhost)
                {
                    if (collidersOnSelf != null)
                    {
                        foreach (MeshCollider collider in collidersOnSelf)
                        {
                            collider.enabled = false;
                        }
                    }
                }

                // For example, a child with colour 16 under a parent drawn in colour 4 resolves to
                // 4 above, so it gets the face and edge materials of colour 4.
                Material material = getMaterial(colorCode);
                Material coloredFaceMaterial = getMaterialForColoredFace();
                Material edgeMaterial = getMaterialForEdge(colorCode);
                if (faceTrans != null)
                    faceTrans.GetComponent<MeshRenderer>().sharedMaterial = material;
                if (faceTrans_LOD1 != null)
                    faceTrans_LOD1.GetComponent<MeshRenderer>().sharedMaterial = material;
                if (coloredFaceTrans != null)
                    coloredFaceTrans.GetComponent<MeshRenderer>().sharedMaterial = coloredFaceMaterial;
                if (coloredFaceTrans_LOD1 != null)
                    coloredFaceTrans_LOD1.GetComponent<MeshRenderer>().sharedMaterial = coloredFaceMaterial;
                if (edgeTrans != null)
                    edgeTrans.GetComponent<MeshRenderer>().sharedMaterial = edgeMaterial;
                if (edgeTrans_LOD1 != null)
                    edgeTrans_LOD1.GetComponent<MeshRenderer>().sharedMaterial = edgeMaterial;

                //透明material, Edge使用non raycasting的Layer
                if (!IsForStepEditor)
                {
                    // This reference comparison works because getMaterialForEdge returns the same
                    // cached TransparentEdgeMaterial instance.
                    if (edgeMaterial == TransparentEdgeMaterial)
                    {
                        edgeTrans.gameObject.layer = edgeTrans_LOD1.gameObject.layer = LayerMask.NameToLayer("Default");
                    }
                    else
                    {
                        edgeTrans.gameObject.layer = edgeTrans_LOD1.gameObject.layer = LayerMask.NameToLayer("GameWorldForStepPreview_Edge");
                    }
                }

                break;
            // Disable and Collision paint every face and LOD renderer with the shared disable
            // material, whatever the colour, and the edges with the disable edge material.
            case DrawableElement.DrawableElementStateT.Disable:
            case DrawableElement.DrawableElementStateT.Collision:
                if (state == DrawableElement.DrawableElementStateT.Disable)
                {
                    if (collidersOnSelf != null)
                    {
                        foreach (MeshCollider collider in collidersOnSelf)
                        {
                            collider.enabled = false;
                        }
                    }
                }

                if (faceTrans != null)
                    faceTrans.GetComponent<MeshRenderer>().sharedMaterial = DefaultDisableMaterial;
                if (faceTrans_LOD1 != null)
                    faceTrans_LOD1.GetComponent<MeshRenderer>().sharedMaterial = DefaultDisableMaterial;
                if (coloredFaceTrans != null)
                    coloredFaceTrans.GetComponent<MeshRenderer>().sharedMaterial = DefaultDisableMaterial;
                if (coloredFaceTrans_LOD1 != null)
                    coloredFaceTrans_LOD1.GetComponent<MeshRenderer>().sharedMaterial = DefaultDisableMaterial;
                if (edgeTrans != null)
                    edgeTrans.GetComponent<MeshRenderer>().sharedMaterial = DisableEdgeMaterial;
                if (edgeTrans_LOD1 != null)
                    edgeTrans_LOD1.GetComponent<MeshRenderer>().sharedMaterial = DisableEdgeMaterial;

                break;
        }

        if (go_on)
        {
            // Children are painted with the colour resolved at this level as their parent colour.
            foreach (Ins_DrawableElement subDE in insDE.subPartToDEMap.Values)
            {
                if (subDE != null && subDE.part != null)
                {
                    subDE.updatePartColorRecursively(subDE.transform, state, colorCode, isEnabled);
                }
            }
        }
        return go_on;
    }

    /// <summary>
    /// Shortcut that draws with the part's own colour and adds it to the game world.
    /// </summary>
    public void draw(LDrawPart part, Transform face, Transform coloredFace, Transform edge)
    {
        draw(part, face, coloredFace, edge, true);
    }

    public void draw(LDrawPart part, Transform face, Transform coloredFace, Transform edge, bool addToGameWorld)
    {
        draw(part, part.ColorCode, face, coloredFace, edge, addToGameWorld);
    }

    /// <summary>
    /// Binds this element to the part and builds its rendering. It subscribes to part events when
    /// added to the game world, draws sub-parts as child elements, assigns the face, colored-face
    /// and edge meshes with their LOD copies, and sets up colliders. Meshes that are missing cause
    /// their renderer objects to be destroyed.
    /// </summary>
    public void draw(LDrawPart part, int colorCode, Transform face, Transform coloredFace, Transform edge,
        bool addToGameWorld, bool isDividedPart = false)
    {
        this.part = part;

        // Clearing the map first means a repeated draw starts with no registered children;
        // existing child objects are not destroyed here.
        subPartToDEMap.Clear();

        // Events are subscribed only for game-world drawing, and OnDestroy unsubscribes them.
        // Removing a handler that was never added is a no-op for C# events.
        if (addToGameWorld)
        {
            part.TransformChanged += OnUpdatePartTransform;
            if (!IsForStepEditor)
            {
                part.onHideChanged += OnUpdatePartHide;
            }
            if (part.Model != null && part.Model.IsSavedAsSubModel)
            {
                part.onModelModified += OnModelModified;
            }
        }

        HandleCurrentStepChanged();

        // A sub-model draws each LDraw part in its steps as a child element. Colour 16 takes this
        // part's colour, for example a sub-part with 16 under colour 4 is drawn in 4.
        if (part.Model.IsRenderedAsSubModel)
        {
            foreach (LDrawStep step in part.Model.Steps)
            {
                foreach (LDrawPrimitive p in step.SubPrimitives)
                {
                    if (p is LDrawPart)
                    {
                        int subPartColor = p.ColorCode;
                        if (subPartColor == 16)
                        {
                            subPartColor = colorCode;
                        }

                        drawSubPart(p as LDrawPart, !part.Model.IsRenderedAsSubModel, subPartColor, addToGameWorld, edge != null);
                    }
                }
            }
        }
        else if (part.Model.subPartsForDividingVertex != null)
        {
            // A model split for dividing vertices draws its listed sub-parts instead, with the
            // same colour-16 rule.
            foreach (LDrawPart p in part.Model.subPartsForDividingVertex)
            {
                int subPartColor = p.ColorCode;
                if (subPartColor == 16)
                {
                    subPartColor = colorCode;
                }

                drawSubPart(p, !part.Model.IsRenderedAsSubModel, subPartColor, addToGameWorld, edge != null);
            }
        }

        // Sub-models, and models with neither face mesh, have nothing of their own to draw, so
        // they stop after their children are created.
        if (part.Model.IsRenderedAsSubModel || (part.Model.MeshForFace == null && part.Model.MeshForColoredFace == null)) return;

        // The colour is computed from the passed colour code, which may differ from part.ColorCode
        // when the parent resolved a 16.
        Color c = ColorLibrary.Instance.GetInsColorForLDrawCode(colorCode, UseCMYKColor);
        // Outside the game world there is no LOD switching, so the prefab's LODGroup is removed at
        // once.
        if (!addToGameWorld)
        {
            DestroyImmediate(GetComponent<LODGroup>());
        }

        // Looks up the low-detail model for the "_Low" renderers by part name, falling back to the
        // full model when none is found.
        LDrawModel lod1Model = ModelLibrary.Instance.getModelForFileName(part.PartName, true);
        if (lod1Model == null) lod1Model = part.Model;

        // sharedMaterial points at a cached material, so setting its colour below affects every
        // renderer that shares that instance.
        meshForFace = part.Model.MeshForFace;
        Material material_face = getMaterial(colorCode);
        face.GetComponent<MeshRenderer>().sharedMaterial = material_face;
        face.GetComponent<MeshRenderer>().sharedMaterial.color = c;
        face.GetComponent<MeshFilter>().sharedMesh = meshForFace;
        // The "_Low" children are found on this element's own transform and filled only for
        // game-world drawing.
        if (addToGameWorld)
        {
            var faceLOD1 = transform.Find("face_Low");
            faceLOD1.GetComponent<MeshRenderer>().sharedMaterial = material_face;
            faceLOD1.GetComponent<MeshRenderer>().sharedMaterial.color = c;
            faceLOD1.GetComponent<MeshFilter>().sharedMesh = lod1Model.MeshForFace;
        }

        meshForColoredFace = part.Model.MeshForColoredFace;
        Material material_coloredFace = getMaterialForColoredFace();
        coloredFace.GetComponent<MeshFilter>().sharedMesh = meshForColoredFace;
        coloredFace.GetComponent<MeshRenderer>().sharedMaterial = material_coloredFace;
        if (addToGameWorld)
        {
            var coloredFaceLOD1 = transform.Find("coloredFace_Low");
            coloredFaceLOD1.GetComponent<MeshFilter>().sharedMesh = lod1Model.MeshForColoredFace;
            coloredFaceLOD1.GetComponent<MeshRenderer>().sharedMaterial = material_coloredFace;
        }

        // Edges are drawn only when an edge transform was passed and the model has an edge mesh.
        if (edge != null && part.Model.MeshForEdge != null)
        {
            Material material_edge = getMaterialForEdge(colorCode);
            meshForEdge = part.Model.MeshForEdge;
            edge.GetComponent<MeshRenderer>().sharedMaterial = material_edge;
            edge.GetComponent<MeshFilter>().sharedMesh = meshForEdge;

            // The low-detail edge is looked up on every call, but its mesh and material are set
            // only for game-world drawing.
            Transform originEdgeLOD1 = transform.Find("edge_Low");
            if (addToGameWorld)
            {
                originEdgeLOD1.GetComponent<MeshRenderer>().sharedMaterial = material_edge;
                originEdgeLOD1.GetComponent<MeshFilter>().sharedMesh = lod1Model.MeshForEdge;
            }

            //透明material, Edge使用non raycasting的Layer
            if (!IsForStepEditor)
            {
                if (material_edge == TransparentEdgeMaterial)
                {
                    originEdgeLOD1.gameObject.layer = edge.gameObject.layer = LayerMask.NameToLayer("Default");
                }
                else
                {
                    originEdgeLOD1.gameObject.layer = edge.gameObject.layer = LayerMask.NameToLayer("GameWorldForStepPreview_Edge");
                }
            }
        }

        // Collider setup for the step editor. With one face mesh, that mesh goes on the existing
        // collider; with both, the face mesh goes there and a second MeshCollider is added for the
        // colored face.
        if (addToGameWorld && IsForStepEditor && !part.Model.IsRenderedAsSubModel && meshCollider != null)
        {
            if (meshForColoredFace == null)
            {
                meshCollider.sharedMesh = meshForFace;
            }
            else if (meshForFace == null)
            {
                meshCollider.sharedMesh = meshForColoredFace;
            }
            else
            {
                meshCollider.sharedMesh = meshForFace;

                MeshCollider coloredFaceMC = gameObject.AddComponent<MeshCollider>();
                coloredFaceMC.sharedMesh = meshForColoredFace;
            }
        }

        // Renderer objects without a mesh are destroyed together with their "_Low" copies. Destroy
        // is deferred to the end of the frame.
        if (addToGameWorld)
        {
            if (meshForFace == null)
            {
                UnityEngine.Object.Destroy(face.gameObject);
                UnityEngine.Object.Destroy(transform.Find("face_Low").gameObject);
            }

            if (meshForColoredFace == null)
            {
                UnityEngine.Object.Destroy(coloredFace.gameObject);
                UnityEngine.Object.Destroy(transform.Find("coloredFace_Low").gameObject);
            }
        }
    }

    /// <summary>
    /// Derives this part's state from the current step's position in the same model and passes it
    /// to UpdateEnableState. Parts in a different model, and calls without a step, are left
    /// unchanged.
    /// </summary>
    public void HandleCurrentStepChanged(LDrawStep currentStep = null, bool isForRenderPreview = false)
    {
        // With no step given, this returns at once.
        if (part.Model.isDividedModel || currentStep == null) return;

        if (part != null)
        {
            DrawableElement.DrawableElementStateT newState = DrawableElement.DrawableElementStateT.Enable;
            // A part without a parent step is hidden.
            if (part.ParentStep != null)
            {
                if (part.ParentStep.ParentModel != currentStep.ParentModel)
                {
                    return;
                }

                // Steps are compared by index in their shared model. For example, a part in step 2
                // with step 5 current is earlier and gets a disable state, while a part in step 7
                // is later and hidden.
                int partStepIndex = part.ParentStep.ParentModel.Steps.IndexOf(part.ParentStep);
                int currentStepIndex = currentStep.ParentModel.Steps.IndexOf(currentStep);
                if (partStepIndex == currentStepIndex)
                {
                    newState = DrawableElement.DrawableElementStateT.Enable;
                }
                else if (partStepIndex > currentStepIndex)
                {
                    newState = DrawableElement.DrawableElementStateT.Hide;
                }
                else
                {
                    // Earlier steps get DisableWOGhost for render previews. Otherwise they get
                    // Disable when there is no UI manager or ghost mode is on, and DisableWOGhost
                    // when ghost mode is off.
                    if (isForRenderPreview)
                    {
                        newState = DrawableElement.DrawableElementStateT.DisableWOGhost;
                    }
                    else if (InstructionModeUIManager.Current == null ||
                        InstructionModeUIManager.Current.UseGhostModeInBuildingSteps)
                    {
                        newState = DrawableElement.DrawableElementStateT.Disable;
                    }
                    else if (!InstructionModeUIManager.Current.UseGhostModeInBuildingSteps)
                    {
                        newState = DrawableElement.DrawableElementStateT.DisableWOGhost;
                    }
                    else
                    {
                        newState = DrawableElement.DrawableElementStateT.Enable;
                    }
                }

            }
            else
            {
                newState = DrawableElement.DrawableElementStateT.Hide;

            }
            // Called without a parent tree, so children are handled inside UpdateEnableState.
            UpdateEnableState(newState);
        }
    }

    /// <summary>
    /// Unsubscribes the part events added in draw, so a destroyed element no longer receives
    /// callbacks.
    /// </summary>
    public void OnDestroy()
    {
        if (part != null)
        {
            part.TransformChanged -= OnUpdatePartTransform;
            // Removed unconditionally even though it is added only outside the step editor;
            // removing a handler that was never added has no effect.
            part.onHideChanged -= OnUpdatePartHide;

            if (part.Model != null && part.Model.IsSavedAsSubModel)
            {
                part.onModelModified -= OnModelModified;
            }
        }

        if (colliderGO != null)
        {
            ColliderCountManager.Instance.DestroyCollidersInGameObject(colliderGO);
            GameObject.Destroy(colliderGO);
        }
        IsDestroyed = true;
    }

    // Use this for initialization
    void Start()
    {
        createdFrame = Time.frameCount + 1; //平台上, Update早一個frame執行(在此機制下, step-editor的part會距離原點遠一些)
    }

    #region Public Methods
    /// <summary>
    /// Inverse of OnUpdatePartTransform: it writes the object's current local position, rotation
    /// and scale back into the part as one TRS matrix.
    /// </summary>
    public void ApplyTransformIntoPart()
    {
        part.TransformMatrix = Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
    }

    /// <summary>
    /// Toggles the outline on this element's face and colored-face renderers, then recurses into
    /// every child element. The renderers are found once by child name and cached.
    /// </summary>
    public void SetHighlight(bool boolValue)
    {
        // User-level sub-models skip their own renderers but still pass the highlight to their
        // children.
        if (!part.Model.IsUserLevelSubModel)
        {
            if (mMeshRenderer == null && transform.Find("face") != null)
            {
                mMeshRenderer = transform.Find("face").GetComponent<MeshRenderer>();
            }
            if (mColoredMeshRenderer == null && transform.Find("coloredFace") != null)
            {
                mColoredMeshRenderer = transform.Find("coloredFace").GetComponent<MeshRenderer>();
            }

            if (mMeshRenderer != null)
            {
                mMeshRenderer.GetComponent<cakeslice.Outline>().eraseRenderer = !boolValue;
            }
            if (mColoredMeshRenderer != null)
            {
                mColoredMeshRenderer.GetComponent<cakeslice.Outline>().eraseRenderer = !boolValue;
            }
        }

        // Each child applies the same rule, so highlighting reaches the whole drawn tree.
        if (subPartToDEMap != null)
        {
            foreach (KeyValuePair<LDrawPart, Ins_DrawableElement> kv in subPartToDEMap)
            {
                kv.Value.SetHighlight(boolValue);
            }
        }
    }
    #endregion
}

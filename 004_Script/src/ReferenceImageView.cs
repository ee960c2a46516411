/*
 * Renders one ReferenceImage as a textured mesh, with an optional overlay mesh and a box collider.
 * Events subscribed in Initialize mirror the image's transform, opacity, lock and selection state.
 * The hidden and overlay flags are polled every frame in Update. An opacity of exactly 1 uses the
 * opaque material, and any other value switches to a transparent copy.
 */
using UnityEngine;
using Zenject;

public class ReferenceImageView : MonoBehaviour, ISelectableWorldObject
{
    [SerializeField]
    private MeshRenderer _meshRenderer;
    [SerializeField]
    private MeshRenderer _overlayMeshRenderer;
    [SerializeField]
    private BoxCollider _collider;
    [SerializeField]
    private Material _transparentMaterial;

    /// <summary>
    /// The transparent material is instantiated here and destroyed in OnDestroy. The other two come
    /// from the renderers' .material.
    /// </summary>
    private Material _transparentMaterialInstance;
    private Material _opaqueMaterialInstance;
    private Material _overlayMaterialInstance;
    private int _defaultLayer;
    private int _lockedLayer;
    private int _ignoreRaycastLayer;

    public ReferenceImage ReferenceImage { get; private set; }
    public ISelectable Selectable => ReferenceImage;
    public Vector3 Size
    {
        get => _collider.size;
        set => _collider.size = value;
    }

    public void Initialize(ReferenceImage refImg)
    {
        ReferenceImage = refImg;

        // Reading .material yields a per-renderer copy, so setting the texture does not touch the
        // shared asset.
        _opaqueMaterialInstance = _meshRenderer.material;
        _opaqueMaterialInstance.mainTexture = refImg.Texture;
        _meshRenderer.transform.localScale = refImg.LocalSize;

        _transparentMaterialInstance = Instantiate(_transparentMaterial);
        _transparentMaterialInstance.mainTexture = refImg.Texture;

        _overlayMaterialInstance = _overlayMeshRenderer.material;
        _overlayMaterialInstance.mainTexture = refImg.Texture;
        _overlayMeshRenderer.transform.localScale = refImg.LocalSize;

        _collider.size = refImg.LocalSize;

        // Records the starting layer before UpdateLayer changes it, so unlocking or deselecting
        // can restore it.
        _defaultLayer = gameObject.layer;
        _lockedLayer = LayerMask.NameToLayer("ReferenceImageLocked");
        _ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");

        ReferenceImage.TransformUpdated += ReferenceImage_TransformUpdated;
        ReferenceImage.OpacityUpdated += ReferenceImage_OpacityUpdated;
        ReferenceImage.LockedStateUpdated += ReferenceImage_LockedStateUpdated;
        ReferenceImage.SelectionStateChanged += ReferenceImage_SelectionStateChanged;

        // Brings the view in line with the image's current state once, since the events only
        // report later changes.
        UpdateColor();
        UpdateLayer();
        UpdateTransform();
    }

    private void ReferenceImage_SelectionStateChanged()
    {
        UpdateLayer();
    }

    private void Update()
    {
        _overlayMeshRenderer.enabled = ReferenceImage.IsOverlay && !ReferenceImage.IsHidden;
        _meshRenderer.enabled = !ReferenceImage.IsHidden;
        _collider.enabled = !ReferenceImage.IsHidden;
    }

    private void UpdateColor()
    {
        Color newColor = new Color(1f, 1f, 1f, ReferenceImage.Opacity);
        _overlayMaterialInstance.color = newColor;

        // Exact comparison, so an opacity of 0.999 already switches to the transparent material.
        if (ReferenceImage.Opacity == 1f)
        {
            // Assigning sharedMaterial swaps materials without creating another copy.
            _meshRenderer.sharedMaterial = _opaqueMaterialInstance;
            return;
        }

        _transparentMaterialInstance.color = newColor;
        _meshRenderer.sharedMaterial = _transparentMaterialInstance;
    }

    private void UpdateLayer()
    {
        // Lock takes precedence over selection.
        if (ReferenceImage.IsLocked)
        {
            gameObject.layer = _lockedLayer;
            return;
        }

        if (ReferenceImage.IsSelected)
        {
            // While selected, the image sits on the Ignore Raycast layer.
            gameObject.layer = _ignoreRaycastLayer;
            return;
        }

        gameObject.layer = _defaultLayer;
    }

    private void UpdateTransform()
    {
        // This local variable shadows Component.transform.
        Transform transform = base.transform;

        transform.localPosition = ReferenceImage.Position;
        transform.localRotation = ReferenceImage.Rotation;
        transform.localScale = ReferenceImage.Scale;
    }

    private void OnDestroy()
    {
        // If Initialize never ran, nothing was subscribed or instantiated.
        if (ReferenceImage == null)
        {
            return;
        }
        ReferenceImage.TransformUpdated -= ReferenceImage_TransformUpdated;
        ReferenceImage.OpacityUpdated -= ReferenceImage_OpacityUpdated;
        ReferenceImage.LockedStateUpdated -= ReferenceImage_LockedStateUpdated;
        ReferenceImage.SelectionStateChanged -= ReferenceImage_SelectionStateChanged;

        // Only the material instantiated in Initialize is destroyed here.
        DestroyImmediate(_transparentMaterialInstance);
    }

    private void ReferenceImage_TransformUpdated()
    {
        UpdateTransform();
    }

    private void ReferenceImage_OpacityUpdated()
    {
        UpdateColor();
    }

    private void ReferenceImage_LockedStateUpdated()
    {
        UpdateLayer();
    }
}

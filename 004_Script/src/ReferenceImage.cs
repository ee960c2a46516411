/*
 * Models an image placed in the scene as a reference: its name, placement, opacity, and its lock,
 * hide, overlay and name states, raising an event as each one changes. Only members marked
 * JsonProperty are saved, so the raw TextureData bytes and the selection state are left out.
 * LoadTexture decodes TextureData into a Texture2D and must run before GetHitColor, which reads
 * colors from that texture. UnloadTexture destroys the texture.
 */
using System;
using Studio.Connectivity;
using Infohazard.Core;
using Newtonsoft.Json;
using Script.LDrawFiles;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class ReferenceImage : ISelectable, IRenameable, IColorPickableRGB
{
    private float _opacity = 1f;
    private bool _isSelected;
    private bool _isLocked;
    private bool _isHidden;
    private bool _isOverlay;
    private string _customName;
    public event Action TransformUpdated;
    public event Action OpacityUpdated;
    public event Action LockedStateUpdated;
    public event Action HiddenStateUpdated;
    public event Action OverlayStateUpdated;
    public event Action CustomNameUpdated;
    public event Action SelectionStateChanged;
    /// <summary>
    /// Raises SelectionStateChanged only when the value actually changes, unlike the lock, hide,
    /// overlay and opacity setters, which raise their events on every assignment.
    /// </summary>
    public bool IsSelected {
        get => _isSelected;
        set {
            if (_isSelected == value) return;
            _isSelected = value;
            SelectionStateChanged?.Invoke();
        }
    }
    
    [JsonProperty]
    public string ImageName { get; set; }
    
    public byte[] TextureData { get; set; }

    /// <summary>
    /// Position, Rotation and Scale are stored in these serializable forms and converted on each
    /// get and set.
    /// </summary>
    [JsonProperty]
    private SerializableVector3 InternalPosition { get; set; }

    [JsonProperty]
    private SerializableQuaternion InternalRotation { get; set; }

    [JsonProperty]
    private SerializableVector3 InternalScale { get; set; }

    [JsonProperty]
    public bool IsOverlay
    {
        get => _isOverlay;
        set
        {
            _isOverlay = value;
            OverlayStateUpdated?.Invoke();
        }
    }

    [JsonProperty]
    public bool FreeScaling { get; set; }
    
    
    [JsonProperty]
    public bool IsLocked
    {
        get => _isLocked;
        set
        {
            _isLocked = value;
            LockedStateUpdated?.Invoke();
        }
    }
    
    [JsonProperty]
    public bool IsHidden
    {
        get => _isHidden;
        set
        {
            _isHidden = value;
            HiddenStateUpdated?.Invoke();
        }
    }
    
    [JsonProperty]
    public float Opacity {
        get => _opacity;
        set
        {
            _opacity = value;
            OpacityUpdated?.Invoke();
        }
    }

    /// <summary>
    /// Each of the three transform setters raises TransformUpdated on every assignment.
    /// </summary>
    public Vector3 Position {
        get => InternalPosition;
        set {
            InternalPosition = value;
            TransformUpdated?.Invoke();
        }
    }

    public Quaternion Rotation {
        get => InternalRotation;
        set {
            InternalRotation = value;
            TransformUpdated?.Invoke();
        }
    }

    public Vector3 Scale {
        get => InternalScale;
        set {
            InternalScale = value;
            TransformUpdated?.Invoke();
        }
    }
    /// <summary>
    /// Texture size in pixels with z fixed at 1, set by LoadTexture.
    /// </summary>
    public Vector3 LocalSize { get; private set; }
    
    public Texture2D Texture { get; private set; }

    public string DefaultName => ImageName;

    [JsonProperty]
    public string CustomName {
        get => _customName;
        set {
            if (_customName == value) return;
            _customName = value;
            CustomNameUpdated?.Invoke();
        }
    }


    public void LoadTexture() {
        // The 1x1 size is only a starting size; LoadImage replaces it with the decoded image's
        // dimensions.
        Texture = new Texture2D(1, 1);
        Texture.LoadImage(TextureData);
        LocalSize = new Vector3(Texture.width, Texture.height, 1f);
    }

    public void UnloadTexture() {
        // Unity's bool conversion is false for a null or already destroyed texture, so a second
        // call does nothing.
        if (!Texture) return;
        UnityEngine.Object.DestroyImmediate(Texture);
        Texture = null;
    }

    /// <summary>
    /// Maps a world-space hit into the image's local space, where one unit is one pixel and the
    /// image is centered on the origin, then samples that pixel. For a 100x50 texture, a hit at the
    /// local origin gives (50, 25), and the row flip turns that into (50, 24).
    /// </summary>
    public Color GetHitColor(RaycastHit hit)
    {
        Matrix4x4 matrix = Matrix4x4.TRS(Position, Rotation, Scale);
        Vector3 localPoint = matrix.inverse.MultiplyPoint3x4(hit.point);
        Vector2Int pixelCoords = Vector2Int.RoundToInt(localPoint.ToXY());
        pixelCoords += new Vector2Int(Texture.width / 2, Texture.height / 2);
        // Clamping moves a hit outside the image onto its nearest edge pixel.
        pixelCoords.x = Mathf.Clamp(pixelCoords.x, 0, Texture.width - 1);
        pixelCoords.y = Mathf.Clamp(pixelCoords.y, 0, Texture.height - 1);
        // Mirrors the row index within the texture before GetPixel reads it.
        pixelCoords.y = Texture.height - 1 - pixelCoords.y;
        return Texture.GetPixel(pixelCoords.x, pixelCoords.y);
    }
}

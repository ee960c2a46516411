/*
 * Offscreen renderer that turns a part or model into pixels through one serialized camera, which
 * stays disabled except while a render runs. The part renders place the model at x = -200000 and
 * aim the camera there through a CameraControlInfo; when none is passed, a new one is built with a
 * default zoom, and it is returned to the caller. RenderToRenderTexture queues immediate mesh
 * draws, while RenderGameWorldToRenderTexture instantiates a temporary prefab object and renders
 * through DivideAndMergeRender, which tiles outputs larger than the screen. RenderToByte and
 * RenderToTexture copy another camera's settings to capture its view. The two part renders do
 * their main work under the static SyncRoot lock.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;
using System.Linq;
using System;
using Script.Services;

public class RenderTextureWorld : MonoBehaviour
{
    [SerializeField] private Camera _camera;
    /// <summary>
    /// Static, so calls through any instance share one lock.
    /// </summary>
    public static readonly object SyncRoot = new object();

    /// <summary>
    /// Assigned in Start to the most recently started instance; null before any has started.
    /// </summary>
    public static RenderTextureWorld Current { get; private set; } = null;
    public Camera Camera { get { return _camera; } }

    private void Start()
    {
        Current = this;
        SetupCamera();
    }

    private void SetupCamera()
    {
        // Each render method turns the camera on for its own work and off again at the end.
        Camera.enabled = false;
    }

    /// <summary>
    /// Scratch state for RenderGameWorldToRenderTexture: the prefabs are loaded once and cached,
    /// while the instantiated object and its drawable element are replaced on every call.
    /// </summary>
    GameObject _partGameObject = null;
    GameObject _partPrefab = null;
    GameObject _partPrefabForRender = null;
    Ins_DrawableElement _de = null;

    public CameraControlInfo RenderToRenderTexture(LDrawModel model, CameraControlInfo cameraInfo, RenderTexture renderTexture, bool drawEdge, Camera targetCamera = null)
    {
        // Wraps the model in a fresh part whose only settings are the model and its file name,
        // then delegates to the part overload.
        LDrawPart part = new LDrawPart();
        part.Model = model;
        part.PartName = model.FileName;
        return RenderToRenderTexture(part, cameraInfo, renderTexture, drawEdge, targetCamera);
    }

    /// <summary>
    /// Queues meshes with Graphics.DrawMesh for Camera alone on layer 0: face, optional edge and
    /// coloured face, then the same three for each dividing-vertex sub-part offset by its
    /// transform. Submodels recurse into every part of every step.
    /// </summary>
    private void DrawMesh(LDrawPart part, Matrix4x4 combinedMatrix, bool drawEdge)
    {
        Graphics.DrawMesh(part.Model.MeshForFace, combinedMatrix, DrawableElement.GetMaterialForRenderTexture(part.ColorCode),
            0, Camera);
        if(drawEdge)
            Graphics.DrawMesh(part.Model.meshForEdge, combinedMatrix, DrawableElement.getMaterialForEdge(part.ColorCode),
            0, Camera);
        if (part.Model.MeshForColoredFace != null)
            Graphics.DrawMesh(part.Model.MeshForColoredFace, combinedMatrix, DrawableElement.MaterialForColoredFace,
                0, Camera);
        if (part.Model.subPartsForDividingVertex != null)
            foreach (var vertexPart in part.Model.subPartsForDividingVertex)
            {
                // Vertex sub-parts are drawn with the parent part's colour, not their own.
                Graphics.DrawMesh(vertexPart.Model.MeshForFace, combinedMatrix * vertexPart.TransformMatrix,
                    DrawableElement.GetMaterialForRenderTexture(part.ColorCode), 0, Camera);
                if (drawEdge)
                    Graphics.DrawMesh(vertexPart.Model.meshForEdge, combinedMatrix * vertexPart.TransformMatrix,
                    DrawableElement.getMaterialForEdge(part.ColorCode), 0, Camera);
                if (vertexPart.Model.MeshForColoredFace != null)
                    Graphics.DrawMesh(vertexPart.Model.MeshForColoredFace, combinedMatrix * vertexPart.TransformMatrix,
                        DrawableElement.MaterialForColoredFace, 0, Camera);
            }
        if (part.Model.IsRenderedAsSubModel)
        {
            List<LDrawStep>.Enumerator i = part.Model.Steps.GetEnumerator();
            while (i.MoveNext())
            {
                LDrawStep j = i.Current;
                List<LDrawPrimitive>.Enumerator k = j.SubPrimitives.GetEnumerator();
                while (k.MoveNext())
                {
                    var subPrimitive = k.Current;
                    if (subPrimitive is LDrawPart)
                    {
                        var subPart = subPrimitive as LDrawPart;
                        // 16 is the LDraw code for inheriting the parent's colour. The resolved
                        // colour is set on the sub-part only for this draw and restored
                        // afterwards.
                        var originalColorCode = subPart.ColorCode;
                        if (subPart.ColorCode == 16)
                            subPart.ColorCode = part.ColorCode;
                        // Matrices compose through the recursion: a part two levels deep is drawn
                        // at combinedMatrix * child.TransformMatrix * grandchild.TransformMatrix.
                        DrawMesh(subPart, combinedMatrix * subPart.TransformMatrix, drawEdge);
                        subPart.ColorCode = originalColorCode;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Returns null without enabling the camera when the part or its model is missing.
    /// </summary>
    public CameraControlInfo RenderToRenderTexture(LDrawPart part, CameraControlInfo cameraInfo, RenderTexture renderTexture, bool drawEdge, Camera targetCamera = null)
    {
        if (part == null)
        {
            return null;
        }
        if (part.Model == null)
        {
            return null;
        }
        Camera.enabled = true;
        lock (SyncRoot)
        {
            // The same offset is added to the camera target below, so the view stays centred on
            // the moved model.
            Vector3 offsetPos = new Vector3(-200000, 0, 0);

            DrawMesh(part, Matrix4x4.TRS(offsetPos, Quaternion.identity, Vector3.one), drawEdge);

            Vector3 targetPos;
            Vector3 size = part.Model.Bounds.size;

            targetPos = part.Model.Bounds.center;

            if (cameraInfo == null)
            {
                cameraInfo = new CameraControlInfo();
                // Zoom is 1.2 times the bounds diagonal with a floor of 0.6; bounds size (3,4,0)
                // has magnitude 5 and gives 6, while a magnitude of 0.2 gives 0.6.
                cameraInfo.zoomDistance = Mathf.Max(0.6f, size.magnitude * 1.2f);
            }
            
            cameraInfo.targetPos = targetPos + offsetPos;
            cameraInfo.updateCameraTransform(Camera.transform, 10000);
            cameraInfo.isChanged = false;

            // The target texture is cleared straight after Render, so the camera keeps no
            // reference to the caller's texture.
            Camera.targetTexture = renderTexture;
            Camera.Render();
            Camera.targetTexture = null;
        }
        Camera.enabled = false;
        return cameraInfo;
    }

    /// <summary>
    /// Returns PNG bytes. Without a target camera, the model is rendered through
    /// RenderToRenderTexture and the whole texture is read. With one, that camera's settings are
    /// copied and whatever its culling layers show is rendered; the model argument is not used in
    /// that branch. The result is cropped or padded into a texture of width height * 1.37.
    /// </summary>
    public byte[] RenderToByte(LDrawModel model, RenderTexture renderTexture, bool drawEdge, CameraControlInfo cameraInfo = null, Camera targetCamera = null)
    {
        Camera.enabled = true;

        int xOffset = 0;
        int yOffset = 0;
        Texture2D texture;
        if (targetCamera == null)
        {
            RenderToRenderTexture(model, cameraInfo, renderTexture, drawEdge, targetCamera);
            texture = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
        }
        else
        {
            // The target's clear flags are forced to SolidColor before CopyFrom, so the copy
            // clears to the transparent colour set next; the target's own flag is restored after
            // Render.
            var temp = Camera.backgroundColor;
            var originalClearFlag = targetCamera.clearFlags;
            targetCamera.clearFlags = CameraClearFlags.SolidColor;

            Camera.CopyFrom(targetCamera);
            Camera.cullingMask = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ignore Raycast") |
                 1 << LayerMask.NameToLayer("GameWorldForStepPreview_Edge");
            Camera.backgroundColor = Color.clear;
            var targetTexture = targetCamera.targetTexture;
            Camera.targetTexture = renderTexture;
            Camera.Render();
            Camera.targetTexture = null;
            Camera.rect = new Rect(0, 0, 1, 1);
            Camera.backgroundColor = temp;
            targetCamera.clearFlags = originalClearFlag;

            int addingWidth;
            int addingHeight;

            // In either branch the output width is the camera height times 1.37, and xOffset is
            // half its difference from the camera width. A 1000x800 camera gives 1096 and 48; a
            // 2000x800 one gives 1096 and -452.
            if (targetCamera.pixelHeight * 1.37f < targetCamera.pixelWidth)
            {
                addingWidth = (int)(targetCamera.pixelHeight * 1.37f);
                addingHeight = targetCamera.pixelHeight;
                xOffset = addingWidth - targetCamera.pixelWidth;
                xOffset /= 2;
            }
            else
            {
                addingWidth = (int)(targetCamera.pixelHeight * 1.37f);
                addingHeight = targetCamera.pixelHeight;
                xOffset = addingWidth - targetCamera.pixelWidth;
                xOffset /= 2;
            }

            texture = new Texture2D(addingWidth, addingHeight, TextureFormat.ARGB32, false);
            // Starts fully transparent, so margins that ReadPixels does not cover stay clear.
            for (var xi = 0; xi < addingWidth; xi++)
                for (var yi = 0; yi < addingHeight; yi++)
                    texture.SetPixel(xi, yi, Color.clear);
        }
        var prev = RenderTexture.active;
        RenderTexture.active = renderTexture;
        if (targetCamera == null)
        {
            texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        }
        else
        {
            // A negative offset means the camera is wider than the output, so the read starts
            // |xOffset| pixels into its rect to take the centre (452 in the 2000-wide example).
            // Otherwise the full camera rect is written xOffset pixels in from the left.
            if (xOffset < 0)
                texture.ReadPixels(new Rect(targetCamera.pixelRect.x - xOffset, targetCamera.pixelRect.y, texture.width, texture.height), 0, 0);
            else
                texture.ReadPixels(targetCamera.pixelRect, xOffset, yOffset);
        }

        texture.Apply();
        RenderTexture.active = prev;
        Camera.enabled = false;
        var bytes = texture.EncodeToPNG();
        // The texture is destroyed after encoding; only the PNG bytes leave the method.
        Destroy(texture);
        return bytes;
    }

    /// <summary>
    /// Renders the copied camera's view over bgColor and returns a new readable Texture2D owned by
    /// the caller. targetCamera is dereferenced, so a camera has to be passed.
    /// </summary>
    public Texture2D RenderToTexture(Color bgColor, RenderTexture renderTexture, CameraControlInfo cameraInfo = null, Camera targetCamera = null)
    {
        Camera.enabled = true;
        var temp = Camera.backgroundColor;
        Camera.CopyFrom(targetCamera);
        Camera.rect = new Rect(0, 0, 1, 1);
        Camera.cullingMask = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Ignore Raycast") |
             1 << LayerMask.NameToLayer("GameWorldForStepPreview_Edge");
        Camera.backgroundColor = bgColor;
        var targetTexture = targetCamera.targetTexture;
        Camera.targetTexture = renderTexture;
        Camera.Render();
        Camera.targetTexture = null;
        Camera.rect = new Rect(0, 0, 1, 1);
        Camera.backgroundColor = temp;

        Texture2D texture= new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);

        var prev = RenderTexture.active;
        RenderTexture.active = renderTexture;
        texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        texture.Apply();
        RenderTexture.active = prev;
        Camera.enabled = false;
        return texture;
    }

    /// <summary>
    /// Renders a part into resultTexture orthographically, using an instantiated object instead of
    /// immediate draws. A hidden part is unhidden as a side effect. The camera's orthographic mode
    /// is saved and restored around the call.
    /// </summary>
    public CameraControlInfo RenderGameWorldToRenderTexture(LDrawPart part, CameraControlInfo cameraInfo, Texture2D resultTexture, bool drawEdge, Camera targetCamera = null, bool useSameScale = false, float partScale = 1.5f)
    {
        if (part == null)
        {
            return null;
        }

        if (part.IsHided)
        {
            part.IsHided = false;
        }

        if (part.Model == null)
        {
            return null;
        }

        var originalOrthographic = Camera.orthographic;
        Camera.orthographic = true;

        Camera.enabled = true;
        lock (SyncRoot)
        {
            Vector3 offsetPos = new Vector3(-200000, 0, 0);

            if (_partPrefab == null) _partPrefab = Resources.Load("InstructionMaker/PartForRenderStepPreview") as GameObject;
            if (_partPrefabForRender == null) _partPrefabForRender = Resources.Load("PartForRender") as GameObject;
            // The step-preview prefab is used when no GameWorld is current and the general render
            // prefab otherwise; the face, coloredFace and edge children are looked up by name
            // below.
            if (GameWorld.Current == null)
                _partGameObject = Instantiate(_partPrefab) as GameObject;
            else
                _partGameObject = Instantiate(_partPrefabForRender) as GameObject;

            _partGameObject.name = "Part for texture for part";
            _partGameObject.transform.SetParent(transform);
            _partGameObject.transform.localScale = Vector3.one;
            _partGameObject.tag = "RenderTextureWorld";
            _partGameObject.transform.localPosition = offsetPos;
            _de = _partGameObject.GetComponent(typeof(Ins_DrawableElement)) as Ins_DrawableElement;
            if (drawEdge)
            {
                _de.draw(part, part.ColorCode,
                _partGameObject.transform.Find("face"),
                _partGameObject.transform.Find("coloredFace"),
                _partGameObject.transform.Find("edge"),
                false, false);
            }
            else
            {
                // Passing null as the edge transform is how edges are left out.
                _de.draw(part, part.ColorCode,
                _partGameObject.transform.Find("face"),
                _partGameObject.transform.Find("coloredFace"),
                null,
                false, false);
            }

            Vector3 targetPos;
            Vector3 size = part.Model.Bounds.size;

            targetPos = part.Model.Bounds.center;

            if (cameraInfo == null)
            {
                cameraInfo = new CameraControlInfo();
                // PartInfo offsets are added to the new info's starting rotation, while the
                // fallback lookup by part name replaces it outright; both are stored in radians.
                if (part.Model.PartInfo != null)
                {
                    cameraInfo.rotationForModel_x += part.Model.PartInfo.RenderAngleOffset.x * Mathf.Deg2Rad;
                    cameraInfo.rotationForModel_y += part.Model.PartInfo.RenderAngleOffset.y * Mathf.Deg2Rad;
                    cameraInfo.rotationForModel_z += part.Model.PartInfo.RenderAngleOffset.z * Mathf.Deg2Rad;
                }
                else
                {
                    var partInfo = PartIdInfoManager.Instance.GetCustomPreviewAngleFromLDrawItemNo(part.PartName);
                    cameraInfo.rotationForModel_x = partInfo.RenderAngleOffset.x * Mathf.Deg2Rad;
                    cameraInfo.rotationForModel_y = partInfo.RenderAngleOffset.y * Mathf.Deg2Rad;
                    cameraInfo.rotationForModel_z = partInfo.RenderAngleOffset.z * Mathf.Deg2Rad;
                }
                // A bounds magnitude of 50 gives 210 in both modes at the default partScale of
                // 1.5. With partScale 3 and useSameScale false it gives 105. Anything under 100 is
                // raised to 100.
                cameraInfo.zoomDistance = Mathf.Max(100f, useSameScale ? size.magnitude * 4.2f : size.magnitude * 4.2f * 1.5f / partScale);
            }

            if (useSameScale)
            {
                // Ties the scale to the output height relative to the loaded document's height.
                // With partScale 1.5, texture height 200 and document height 1100, the size is 550
                // / 1.5 * 200 / 1100 ≈ 66.7.
                Camera.orthographicSize = (550f / partScale) * (float)resultTexture.height * 1f / (float)_loadedFileService.LoadedFile.InsData.DocumentHeight;
            }
            else
            {
                // The bounds magnitude is truncated before dividing: 7.9 with partScale 1.5 gives
                // 7 / 1.5 ≈ 4.67.
                Camera.orthographicSize = (int)size.magnitude / partScale;
            }
            cameraInfo.targetPos = targetPos + offsetPos;
            cameraInfo.updateCameraTransform(Camera.transform, Mathf.CeilToInt(Camera.orthographicSize * 10f));
            // The model rotation turns the object around the camera target rather than turning the
            // camera; the rotation is skipped when ToAngleAxis returns an infinite or NaN axis.
            Quaternion.Euler(cameraInfo.rotationForModel_x * Mathf.Rad2Deg, cameraInfo.rotationForModel_y * Mathf.Rad2Deg, cameraInfo.rotationForModel_z * Mathf.Rad2Deg).ToAngleAxis(out var angle, out var axis);
            if (!float.IsInfinity(axis.x)
                && !float.IsInfinity(axis.y)
                && !float.IsInfinity(axis.z)
                && !float.IsNaN(axis.x)
                && !float.IsNaN(axis.y)
                && !float.IsNaN(axis.z))
                _partGameObject.transform.RotateAround(cameraInfo.targetPos, axis, angle);
            cameraInfo.isChanged = false;

            DivideAndMergeRender(Camera, resultTexture, () =>
            {
                
                Camera.Render();
            });
            // Detaches every mesh from its filter before the object is destroyed.
            foreach(var meshFilter in _de.GetComponentsInChildren<MeshFilter>())
            {
                meshFilter.mesh = null;
            }
            GameObject.DestroyImmediate(_partGameObject); //큐브들이 불필요해지는 순간이 와도 파트렌더에서 사용하는 카메라도 공유되므로 삭제함
            
            // Returns the preview world to the origin with no rotation after each render.
            if (Ins_GameWorldForRenderStepPreview.Current != null)
            {
                Ins_GameWorldForRenderStepPreview.Current.transform.position = Vector3.zero;
                Ins_GameWorldForRenderStepPreview.Current.transform.rotation = Quaternion.identity;
            }
        }
        Camera.enabled = false;
        Camera.orthographic = originalOrthographic;
        return cameraInfo;
    }

    /// <summary>
    /// Camera Screen Point를 Texture Point로 읽음(0,0->왼쪽 아래)
    /// </summary>
    /// <param name="renderDelegate"></param>
    public void DivideAndMergeRender(Camera camera, Texture2D resultTexture, Action renderDelegate, int componentScale = 1)
    {
        // The tile limit is the smaller of the screen size and 2048 on each axis. On a 1920x1080
        // screen a 1500x1000 output renders in one pass, while a 3000x1000 one is tiled.
        int availableTextureWidth = Mathf.Min(Screen.width, 2048);
        int availableTextureHeight = Mathf.Min(Screen.height, 2048);

        // Single pass: renders once into a temporary texture of the output's size and reads it
        // back whole.
        if (resultTexture.width <= availableTextureWidth && resultTexture.height <= availableTextureHeight && componentScale == 1)
        {
            RenderTexture rt = RenderTextureGenerator.generateRenderTexture(resultTexture.width, resultTexture.height, 8, 24, FilterMode.Trilinear);
            Camera.targetTexture = rt;
            renderDelegate.Invoke();
            RenderTexture prev = RenderTexture.active;
            RenderTexture.active = rt;
            resultTexture.ReadPixels(new Rect(0, 0, resultTexture.width, resultTexture.height), 0, 0);
            resultTexture.Apply();
            RenderTexture.active = prev;
            Camera.targetTexture = null;
            rt.Release();
            return;
        }
        else
        {
            int pad = 20;//20 가장자리 잘림 방지용 생성
            int padOnBoth = pad * 2;
            int xCount = 1;
            int yCount = 1;
            int componentWidthTexture = resultTexture.width;
            int componentHeightTexture = resultTexture.height;
            int componentWidthScreen = componentWidthTexture - padOnBoth;
            int componentHeightScreen = componentHeightTexture - padOnBoth;
            RenderTexture rt = null;
            // With 1920 available and width 3000: scale 3000 / 1880 ≈ 1.596, 2 tiles, and tile
            // width ceil(1880 * 1.596 / 2) + 40 = 1540, which leaves 1500 usable pixels each.
            if (resultTexture.width > availableTextureWidth)
            {
                float xScaleLevel = resultTexture.width * 1.0f / (availableTextureWidth - padOnBoth);
                xCount = (int)Mathf.Ceil(xScaleLevel);
                componentWidthTexture = (int)Mathf.Ceil((availableTextureWidth - padOnBoth) * xScaleLevel / xCount) + padOnBoth;

                // An even tile width keeps the usable width even, so componentWidthScreen / 2
                // below has no remainder.
                if (componentWidthTexture % 2 == 1)
                    componentWidthTexture++;
                // Recounted from the rounded width, because rounding can change how many tiles are
                // needed.
                xCount = (int)Mathf.Ceil(resultTexture.width * 1.0f / (componentWidthTexture - padOnBoth));
            }
            if (resultTexture.height > availableTextureHeight)
            {
                float yScaleLevel = resultTexture.height * 1.0f / (availableTextureHeight - padOnBoth);
                yCount = (int)Mathf.Ceil(yScaleLevel);
                componentHeightTexture = (int)Mathf.Ceil((availableTextureHeight - padOnBoth) * yScaleLevel / yCount) + padOnBoth;

                if (componentHeightTexture % 2 == 1)
                    componentHeightTexture++;
                yCount = (int)Mathf.Ceil(resultTexture.height * 1.0f / (componentHeightTexture - padOnBoth));
            }
            componentWidthScreen = componentWidthTexture - padOnBoth;
            componentHeightScreen = componentHeightTexture - padOnBoth;
            // Shrinks the view to one tile's share of the output height; an untiled height keeps
            // the factor at 1, apart from componentScale.
            Camera.orthographicSize = Camera.orthographicSize * (componentHeightTexture) / (float)resultTexture.height * componentScale;
            // An axis without tiling has no padding, so the full size is used and the read below
            // starts at 0 on it.
            if (xCount == 1) componentWidthScreen = componentWidthTexture;
            if (yCount == 1) componentHeightScreen = componentHeightTexture;

            rt = RenderTextureGenerator.generateRenderTexture(componentWidthTexture, componentHeightTexture, 1, 24, FilterMode.Trilinear);
            Vector3 originalCamPos = Camera.transform.position;
            var prev = RenderTexture.active;
            float componentCenterX = 0f;
            float componentCenterY = 0f;
            for (int xIdx = 0; xIdx < xCount; xIdx++)
            {
                for (int yIdx = 0; yIdx < yCount; yIdx++)
                {
                    // Tile centre in pixels relative to the output centre; in the 3000-wide
                    // example the tiles centre at -750 and +750.
                    componentCenterX = -resultTexture.width / 2f + componentWidthScreen / 2 + (componentWidthScreen * xIdx);
                    componentCenterY = -resultTexture.height / 2f + componentHeightScreen / 2 + (componentHeightScreen * yIdx);
                    Camera.targetTexture = rt;
                    Camera.transform.position = originalCamPos;
                    // Resetting first makes ScreenToWorldPoint convert the offset from the
                    // original view, not from the previous tile.
                    Camera.transform.position = Camera.ScreenToWorldPoint(new Vector3(Camera.pixelRect.center.x + componentCenterX, Camera.pixelRect.center.y + componentCenterY, 0f));
                    renderDelegate.Invoke();
                    RenderTexture.active = rt;
                    // Copies the tile without its padding to its place in the output; the last
                    // tile on an axis reads only the pixels left over, 3000 - 1500 = 1500 in the
                    // example.
                    resultTexture.ReadPixels(new Rect(xCount == 1 ? 0 : pad, yCount == 1 ? 0 : pad, xIdx == xCount - 1 ? resultTexture.width - (componentWidthScreen * xIdx): componentWidthScreen, yIdx == yCount - 1 ? resultTexture.height - (componentHeightScreen * yIdx) : componentHeightScreen), //ReadPixel은 Screnn을 기준으로 생각하고 Pixel단위
                         xIdx * componentWidthScreen, yIdx * componentHeightScreen, true);
                    // Clears the active tile texture so the next tile does not start from this
                    // one's pixels.
                    GL.Clear(true, true, Color.clear);
                    RenderTexture.active = prev;
                    Camera.targetTexture = null;
                }
            }
            resultTexture.Apply();
            // Puts the camera back where it started after all tiles.
            Camera.transform.position = originalCamPos;
            RenderTexture.active = prev;
            Camera.targetTexture = null;
            rt.Release();
        }
    }

    private ILoadedFileService _loadedFileService;

    [Inject]
    public void Init(ILoadedFileService loadedFileService)
    {
        // Injected by Zenject; the useSameScale path reads the loaded document's height from this
        // service.
        _loadedFileService = loadedFileService;
    }
}

/*
 * Renders preview textures for LDraw parts, models and steps, optionally trims the transparent
 * border, and caches part textures in static dictionaries. Part previews go through
 * RenderTextureWorld.Current, and model and step previews go through
 * Ins_RenderTextureWorldExtension.Current. Part textures are cached in two-level dictionaries,
 * first by the part's generateKey() and then by a resolution key, with separate tables for cropped
 * and uncropped results. GetNonEmptyRightTopPosition calls makeTexture and keeps its own point
 * cache. The step overload changes which bricks are visible, then renders the step's parent model.
 */
using UnityEngine;
using Script.Services;
using System.Collections.Generic;

/// <summary>
/// All members are static, so the caches below are shared by every caller until ClearCache or
/// ClearTextureCache empties them.
/// </summary>
public class RenderTextureGenerator {

    // 키 : ldrawPart의 clone의 renderKey + 해상도, 
    //얘를 이용해서 ldrawPart(model이름, 색)당 메모리에 하나의 texture만 들고 있도록 최적화
    static Dictionary<string, Dictionary<long, Texture>> ldrawPartToTextureDic = new Dictionary<string, Dictionary<long, Texture>>();
    /// <summary>
    /// Holds textures made with crop = true, under the same part-key and resolution-key layout as
    /// the uncropped table, so a cropped and an uncropped render of one part never overwrite each
    /// other.
    /// </summary>
    static Dictionary<string, Dictionary<long, Texture>> ldrawPartToTextureDicForLeftAlign = new Dictionary<string, Dictionary<long, Texture>>();
    /// <summary>
    /// Holds points found by GetNonEmptyRightTopPosition; it is filled whether or not useCache is
    /// set, so a point is computed at most once per part key and resolution.
    /// </summary>
    static Dictionary<string, Dictionary<long, Vector2>> ldrawPartToNonEmptyPointDicForLeftAlign = new Dictionary<string, Dictionary<long, Vector2>>();

    /// <summary>
    /// Only the dictionaries are emptied; the cached Texture objects are not destroyed here.
    /// </summary>
    public static void ClearCache()
    {
        ldrawPartToTextureDic.Clear();
        ldrawPartToTextureDicForLeftAlign.Clear();
        ldrawPartToNonEmptyPointDicForLeftAlign.Clear();

      
    }

    public static RenderTexture generateRenderTexture(int width, int height, int antialiseLevel = 8, int depthBufferSize = 24, FilterMode filterMode = FilterMode.Bilinear)
    {
        // Non-positive sizes become 1, because RenderTexture needs a size of at least one pixel.
        if (width <= 0)
        {
            width = 1;
        }
        if (height <= 0)
        {
            height = 1;
        }

        RenderTexture renderTexture = new RenderTexture(width, height, depthBufferSize);
        renderTexture.antiAliasing = antialiseLevel; // antialise level must be 1,2,4,8 
        renderTexture.filterMode = filterMode;
        renderTexture.anisoLevel = 1; //FilterMode.Bilinear를 사용하므로 비등방 필터는 OFF.
        renderTexture.wrapMode = TextureWrapMode.Clamp;
        // Create allocates the GPU resource now rather than on first use.
        renderTexture.Create();

        return renderTexture;
    }

    /// <summary>
    /// Square shorthand: 8x antialiasing, 24-bit depth and the default bilinear filter.
    /// </summary>
    public static RenderTexture generateRenderTexture(int width)
    {
        return generateRenderTexture(width, width, 8, 24);
    }

    /// <summary>
    /// Example: 96 x 96 gives 10000 * 96 + 96 = 960096. Pairs get distinct keys as long as height
    /// stays below 10000.
    /// </summary>
    private static long GenerateKeyForResolution(int width, int height)
    {
        //long으로 캐스팅해야한다. 안그러면 int * int 는 int 로 오버플로우 날 수 있다.
        return 10000L * width + height;
    }
    /// <summary>
    /// Removes every resolution of this part from both texture tables, but leaves its point cache
    /// entry in place and does not destroy the textures.
    /// </summary>
    public static void ClearTextureCache(LDrawPart part)
    {
        var k = part.generateKey();
        ldrawPartToTextureDicForLeftAlign.Remove(k);
        ldrawPartToTextureDic.Remove(k);
    }

    /// <summary>  Render parameter를 조절하여 프리뷰 이미지 재조정 가능.
    /// 
    /// </summary>
    public static Texture makeTexture(LDrawPart part, int width = 96, int height = 96, bool useCache = false, bool useSameScale = false, float partScale = 1.5f, CameraControlInfo cameraControlInfo = null, bool crop = false)
    {
        // Odd sizes are rounded up to even, so 95 becomes 96 and 96 stays 96. The rounded size is
        // also the cache key, so requests for 95 and 96 share one entry.
        width += width % 2;
        height += height % 2;



        // On a hit, the same Texture instance is handed to every caller, and no render happens;
        // crop chooses which of the two tables is searched.
        if (useCache)
        {
            var renderKey = part.generateKey();

            if (crop)
            {
                if (ldrawPartToTextureDicForLeftAlign.TryGetValue(renderKey, out var dicByResolution))
                {
                    var resolutionKey = GenerateKeyForResolution(width, height);

                    if (dicByResolution.TryGetValue(resolutionKey, out Texture result))
                    {
                        return result;
                    }
                }
            } else
            {
                if (ldrawPartToTextureDic.TryGetValue(renderKey, out var dicByResolution))
                {
                    var resolutionKey = GenerateKeyForResolution(width, height);

                    if (dicByResolution.TryGetValue(resolutionKey, out Texture result))
                    {
                        return result;
                    }
                }
            }

          
        }

        Texture2D frontTex;
        if (useCache)
        {
            frontTex = new Texture2D(width, height, TextureFormat.ARGB32, false);
        }
        else
        {
            frontTex = new Texture2D(width, height, TextureFormat.ARGB32, false);
        }

        // The texture is named after the model file, and the renderer draws the part into frontTex
        // with the given camera info, useSameScale and partScale.
        frontTex.name = part.Model.FileName;
        RenderTextureWorld.Current.RenderGameWorldToRenderTexture(part, cameraControlInfo, frontTex,
                                                                  true, null, useSameScale, partScale);
        
        // With crop, the render is replaced by a trimmed copy and the full-size original is
        // destroyed; the centre offset from TrimTexture is discarded. The returned texture can
        // then be smaller than width x height.
        if (crop)
        {
            var offsetTrimmedTexture = TrimTexture(frontTex, out _);
            GameObject.DestroyImmediate(frontTex , true);
            frontTex = offsetTrimmedTexture; 
        }

        // The entry is stored under the rounded requested size, not the trimmed size, so a later
        // lookup with the same arguments finds it; any older texture under that key is replaced in
        // the dictionary.
        if (useCache)
        {
            var renderKey = part.generateKey();
            var resolutionKey = GenerateKeyForResolution(width, height);

            Dictionary<long, Texture> dicByResolution;
            if (crop)
            {
                if (!ldrawPartToTextureDicForLeftAlign.TryGetValue(renderKey, out dicByResolution))
                {
                    dicByResolution = new Dictionary<long, Texture>();
                    ldrawPartToTextureDicForLeftAlign[renderKey] = dicByResolution;
                }

                dicByResolution[resolutionKey] = frontTex;
            } else
            {
                if (!ldrawPartToTextureDic.TryGetValue(renderKey, out dicByResolution))
                {
                    dicByResolution = new Dictionary<long, Texture>();
                    ldrawPartToTextureDic[renderKey] = dicByResolution;
                }

                dicByResolution[resolutionKey] = frontTex;
            }
            

        }

        return frontTex;
    }

    /// <summary>
    /// Finds the opaque pixel nearest the top-right corner by testing quarter circles of growing
    /// radius k around that corner. The result's x is a column counted from the left, and its y is
    /// negative, counting rows down from the top. Example: in a 4 x 4 image where only the
    /// top-right pixel is opaque, k = 0 and j = 0 give i = 0, index 3 * 4 + 3 = 15, and the result
    /// (3, -1). If no pixel has alpha above zero, the default (0, 0) is stored and returned.
    /// </summary>
    public static Vector2 GetNonEmptyRightTopPosition(LDrawPart part, int width = 96, int height = 96, bool useCache = false, bool useSameScale = false, float partScale = 1.5f, CameraControlInfo cameraControlInfo = null, bool crop = false)
    {
        // Width and height are rounded here the same way makeTexture rounds them, so the point
        // cache uses the same rounded resolution key. The texture is made only when the point is
        // not cached yet.
        width += width % 2;
        height += height % 2;


        var resolutionKey = GenerateKeyForResolution(width, height);

        var renderKey = part.generateKey();

        // The inner dictionary is created for the part key even before a point is computed.
        if (!ldrawPartToNonEmptyPointDicForLeftAlign.TryGetValue(renderKey, out var dicByResolution))
        {
            dicByResolution = new Dictionary<long, Vector2>();
            ldrawPartToNonEmptyPointDicForLeftAlign.Add(renderKey, dicByResolution);
        }

        if(!dicByResolution.TryGetValue(resolutionKey, out var result))
        {
            // makeTexture may return a cropped texture, so width and height are re-read from the
            // image before indexing the pixel array. Without useCache the texture belongs only to
            // this method and is destroyed once its pixels are copied.
            var img = makeTexture(part, width, height, useCache, useSameScale, partScale, cameraControlInfo, crop) as Texture2D;
            width = img.width;
            height = img.height;
            var pixels = img.GetPixels();
            if (!useCache)
            {
                GameObject.DestroyImmediate(img, true);
            }
            var b = false;
            for (var k = 0; k < Mathf.Max(width, height); ++k)
            {

                // j is the row offset from the top edge and stays within both the image height and
                // the radius. i is the matching column offset from the right edge, clamped so the
                // index never leaves the row.
                for (var j = 0; j < height && j <= k; ++j)
                {
                    var i = Mathf.Min(Mathf.FloorToInt(Mathf.Sqrt(k * k - j * j)), width - 1);
                    // GetPixels lists rows bottom to top, so row height - j - 1 is j rows below
                    // the top edge.
                    if (pixels[(height - j - 1) * width + (width - i - 1)].a > 0f)
                    {
                        result = new Vector2(width - i - 1, -j - 1);
                        b = true;
                        break;
                    }
                }
                if (b)
                    break;
            }

            // Stored even when nothing was found, so a fully transparent part is not rendered
            // again for this resolution.
            dicByResolution[resolutionKey] = result;
        }

        return result;
    }

    /// <summary>
    /// Crops to the bounding box of pixels whose alpha is above zero. Each of the four scans stops
    /// at the first column or row containing such a pixel, and fixer (-10) marks a side not found
    /// yet. Because GetPixels rows run bottom to top, maxUp holds the lowest row index and maxDown
    /// the highest.
    /// </summary>
    public static Texture2D TrimTexture(Texture2D brickImg, out Vector2 centerOffset)
    {
        int width = brickImg.width; int height = brickImg.height; int fixer = -10;

        int maxRight, maxLeft, maxUp, maxDown;
        maxDown = maxUp = maxLeft = maxRight = fixer;


        var pixels = brickImg.GetPixels();
        for (int i = 0; i < width; i++) //left
        {
            for (int j = 0; j < height; j++) //up to down
            {
                var currPix = pixels[j * width + i];
                if (currPix.a > 0f) { maxLeft = i; break; }
            }
            if (maxLeft != fixer) break;
        }

        for (int i = width - 1; i >= 0; i--) //right
        {
            for (int j = 0; j < height; j++) //up to down
            {
                var currPix = pixels[j * width + i];
                if (currPix.a > 0f) { maxRight = i; break; }
            }
            if ((int)maxRight >= 0) break;
        }

        for (int i = 0; i < height; i++) //up
        {
            for (int j = 0; j < width; j++) //left to right
            {
                var currPix = pixels[i * width + j];

                if (currPix.a > 0f) { maxUp = i; break; }
            }
            if (maxUp != fixer) break;
        }

        for (int i = height - 1; i >= 0; i--) //down
        {
            for (int j = 0; j < width; j++) //left to right
            {
                var currPix = pixels[i * width + j];
                if (currPix.a > 0f) { maxDown = i; break; }
            }
            if ((int)maxDown >= 0) break;
        }

        // A fully transparent image leaves every bound at the sentinel, so the bounds fall back to
        // the whole image and a full-size copy is returned.
        if (maxLeft < 0) maxLeft = 0;
        if (maxRight < 0) maxRight = width - 1;
        if (maxUp < 0) maxUp = 0;
        if (maxDown < 0) maxDown = height - 1;


        // Example: opaque columns 10 to 20 give a width of 11, rounded to 12. The extra column can
        // reach past the source's right edge, and such pixels are filled with transparent white
        // below.
        int newWidth = maxRight - maxLeft + 1;
        int newHeight = maxDown - maxUp + 1;
        newWidth += newWidth % 2;
        newHeight += newHeight % 2;

        // The copy keeps the source format, has no mipmaps, and clamps at its edges.
        var newTex = new Texture2D(newWidth, newHeight, brickImg.format, false);
        newTex.wrapMode = TextureWrapMode.Clamp;
        for (int x = 0; x < newTex.width; x++)
        {
            for (int y = 0; y < newTex.height; y++)
            {
                if (x + maxLeft >= brickImg.width || y + maxUp >= brickImg.height)
                {
                    newTex.SetPixel(x, y, new Color(1f, 1f, 1f, 0f));
                }
                else
                {

                    newTex.SetPixel(x, y, pixels[x + maxLeft + ((y + maxUp) * brickImg.width)]);
                }
            }
        }

        // Apply uploads the SetPixel writes to the GPU. For centerOffset, integer division
        // truncates before CeilToInt sees the value: width 100 with columns 10 to 20 gives (100 -
        // 20 - 1 - 10) / 2 = 34.
        newTex.Apply();

        // maxLeft가 가장 왼쪽에 있는 좌표이므로 width - maxLeft - x - 1 ( x = maxRight )만큼 갭이 있다.
        // 그리고 이거의 반이 centeroffset인데, 생각해보니 반만 구하면 space를 공유하고 있으니까 한쪽으로 이동시켜 버린다고 봐도 될 거 같다.

        centerOffset = new Vector2(Mathf.CeilToInt(width - maxRight - 1 - maxLeft) / 2, Mathf.CeilToInt(height - maxDown - 1 - maxUp) / 2); // brickpreview에 사용

        return newTex;
    }

    /// <summary>
    /// 아직은 원래 쓰던 로직으로 만들었습니다.
    /// </summary>
    public static Texture2D CropTexture(Texture2D brickImg, int newWidth, int newHeight)
    {
        // Target sizes are rounded up to even, as in makeTexture.
        newWidth += newWidth % 2;
        newHeight += newHeight % 2;

        // Unlike TrimTexture, this uses the Texture2D constructor's default format and mipmap
        // setting.
        Texture2D newTex = new Texture2D(newWidth, newHeight);
        newTex.wrapMode = TextureWrapMode.Clamp;
        // The new rectangle is centred on the source and the offset is floored. Example: source
        // 100, target 60 gives an offset of 20; a target of 120 gives -10, and the out-of-range
        // border becomes transparent white.
        var diffX = (brickImg.width - newWidth) / 2f;
        var diffY = (brickImg.height - newHeight) / 2f;

        var indexX = Mathf.FloorToInt(diffX);
        var indexY = Mathf.FloorToInt(diffY);

        var pixels = brickImg.GetPixels();

        for (var x = 0; x < newTex.width; ++x)
        {
            for (var y = 0; y < newTex.height; ++y)
            {
                if (x + indexX < 0 || x + indexX >= brickImg.width || y + indexY < 0 || y + indexY >= brickImg.height)
                {
                    newTex.SetPixel(x, y, new Color(1f, 1f, 1f, 0f));
                }
                else
                {
                    newTex.SetPixel(x, y, pixels[x + indexX + ((y + indexY) * brickImg.width)]);
                }
            }
        }

        newTex.Apply();

        return newTex;
    }

    /// <summary>
    /// Renders the model centred on its bounds through the extension renderer, with a component
    /// scale of 1, and returns the renderer's camera info through the out parameter. The render is
    /// then trimmed to its opaque area, the full-size texture is destroyed, and the centre offset
    /// is discarded. Width and height are used as given, without even rounding.
    /// </summary>
    public static Texture2D makeTextureForSubModelPreview(LDrawModel model, int width, int height, CameraControlInfo cameraControlInfo, out CameraControlInfo newCameraControlInfo)
    {
        //들어기긴 전에 FOV=30° 인 camera의 정보를 들고 들어온다.
        //나는 이때 들어온 정보를 사용해서 submodel을 찍는다.
        Texture2D frontTex = new Texture2D(width, height);
        newCameraControlInfo = Ins_RenderTextureWorldExtension.Current.RenderGameWorldToRenderTexture(model, cameraControlInfo, frontTex, true, model.Bounds.center, null, false, 1, false);


        var offsetTrimmedTexture = TrimTexture(frontTex, out _);
        GameObject.DestroyImmediate(frontTex, true);
        frontTex = offsetTrimmedTexture;
        return frontTex;
    }

    //모델 정보, width, height를 받아서 적절한 카메라 각도에서 보여주는 렌더 텍스쳐를 반환한다.
    public static Texture2D makeTexture(LDrawModel model, int maxWidth, int maxHeight, CameraControlInfo cameraControlInfo, out CameraControlInfo newCameraControlInfo,
                                        bool highlightBricksInStep = false, LDrawStep currentStep = null, bool fitCameraToStep = true, bool useCrop = true, int componentScale = 1,
                                        bool highlightSelectingBrick = false, bool adjustCameraToShowAllNewBricks = true)
    {

        //들어기긴 전에 FOV=30° 인 camera의 정보를 들고 들어온다.
        //나는 이때 들어온 정보를 사용해서 submodel을 찍는다.
        var frontTex = Ins_RenderTextureWorldExtension.Current.RenderGameWorldToRenderTexture(model, maxWidth, maxHeight, cameraControlInfo, out newCameraControlInfo
                                                                                              , true, highlightBricksInStep, currentStep, fitCameraToStep
                                                                                              , useCrop, componentScale, highlightSelectingBrick, adjustCameraToShowAllNewBricks);




        // The extension renderer creates and returns the texture itself; only sampling is set
        // here, bilinear filtering and clamping at the edges.
        frontTex.filterMode = FilterMode.Bilinear;
        frontTex.wrapMode = TextureWrapMode.Clamp;

        return frontTex;
    }

    /// <summary>
    /// Returns null, with null camera info, when step is null. Otherwise it makes the bricks up to
    /// this step visible and renders the step's parent model with the step as currentStep.
    /// </summary>
    public static Texture makeTexture(LDrawStep step, int width, int height, CameraControlInfo cameraControlInfo, out CameraControlInfo newCameraControlInfo,
                                      bool highlightBricksInStep = false, bool fitCameraToStep = true, bool useCrop = true, int componentScale = 1,
                                      bool highlightSelectingBrick = false, bool adjustCameraToShowAllNewBricks = true)
    {
        // The out parameter has to be set before the early return, so it is assigned first.
        newCameraControlInfo = null;
        if (step == null)
        {
            return null;
        }

        // 지금 스텝이 hide되있다면 내부의 Renderer는 disable이 되있을 것.. 일단 강제로 다 보이게 한다. (23/09/27 merge 후 변경점)
        // merge 뒤 step을 그려야하니까 step을 보여줘야한다.
        ShowOnlyBricksUpToStep(step);

        return makeTexture(step.ParentModel, width, height, cameraControlInfo, out newCameraControlInfo, highlightBricksInStep, step, fitCameraToStep, useCrop, componentScale
                          , highlightSelectingBrick, adjustCameraToShowAllNewBricks);
    }

    /// <summary>
    /// Collects the parts of every step in the parent model, in order, up to and including the
    /// given step, plus hidden parts inside user-level submodels. Only these are shown, and the
    /// step editor and the step preview world are then told about the change. If the step is not
    /// found in ParentModel.Steps, all steps are collected.
    /// </summary>
    private static void ShowOnlyBricksUpToStep(LDrawStep step)
    {
        List<LDrawPart> partList = new List<LDrawPart>();

        var stepListInModel = step.ParentModel;

        // A side effect that outlives the render: the loaded file's active model becomes the
        // step's parent model.
        LoadedFileService.Instance.LoadedFile.ActiveModel = stepListInModel;

        foreach(var currStep in stepListInModel.Steps)
        {
            foreach(LDrawPrimitive primitive in currStep.SubPrimitives)
            {
                var part = primitive as LDrawPart;
                partList.Add(part);

                if (part.Model.IsUserLevelSubModel) 
                { 
                    // Only subparts that are currently hidden are added here; the submodel part
                    // itself was already added above.
                    foreach(var subPart in part.Model.RecursiveSubLDrawPartsInUserLevelSubModelSet)
                    {
                        if (subPart.IsHided)
                        {
                            partList.Add(subPart); 
                        }  
                        
                    }
                  
                }
              
            }

            if(currStep == step)
            {
                break;
            }
        }
        BelleMexWrapper.Instance.showOnlySelectedBricks(partList, false);
        // Both notifications are skipped when their instance is absent, so the method also works
        // when no editor or preview world exists.
        if (Ins_StepEditor.Current != null)
        {
            Ins_StepEditor.Current.NotifyCurrentStepChanged();
        }

        if (Ins_GameWorldForRenderStepPreview.Current != null)
        {
            Ins_GameWorldForRenderStepPreview.Current.HandleCurrentStepChanged(step);
        }
    }

}

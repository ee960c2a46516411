/*
 * Keeps the settings from the constructor or updateMosaic, and only createMosaic turns them into
 * the textures, brickMap and the two prices, so it must run after each change before any of these
 * are read. createMosaic loads and scales the picture, fills every cell with a 1x1 part of its
 * matched colour, then lets MergeParts replace runs of free same-coloured cells. MergeParts checks
 * a rectangle with CanCover and marks it with SetPart. GetUnitPrice keeps prices in the shared
 * static part tables, so one lookup serves every creator.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Turns a picture into a flat mosaic: the picture is cut to the config's area, scaled to one cell
/// per stud, colour-adjusted in HSV, matched to the nearest solid LDraw colour, and same-coloured
/// cells are then merged into larger parts. brickMap[x, y] has y = 0 at the top row.
/// </summary>
public class MosaicCreator
{
    /// <summary>
    /// MergeParts takes the first entry that fits, so the order decides which part wins, and the
    /// last entry of each array must be the 1x1 part because createMosaic gives it to every cell
    /// before merging.
    /// </summary>
    private static readonly Dictionary<MosaicConfig.BrickTypeT, MosaicBrickInfo[]> s_brickInfos = new Dictionary<MosaicConfig.BrickTypeT, MosaicBrickInfo[]>
    {
        // Largest first; SizeX is the length along LDraw X when the part is not rotated.
        { MosaicConfig.BrickTypeT.Plate, new[] { new MosaicBrickInfo("3020.dat", 4, 2), new MosaicBrickInfo("3021.dat", 3, 2), new MosaicBrickInfo("3710.dat", 4, 1),
            new MosaicBrickInfo("3022.dat", 2, 2), new MosaicBrickInfo("3623.dat", 3, 1), new MosaicBrickInfo("3023.dat", 2, 1), new MosaicBrickInfo("3024.dat", 1, 1) } },
        { MosaicConfig.BrickTypeT.Tile, new[] { new MosaicBrickInfo("2431.dat", 4, 1), new MosaicBrickInfo("3068b.dat", 2, 2), new MosaicBrickInfo("63864.dat", 3, 1),
            new MosaicBrickInfo("3069b.dat", 2, 1), new MosaicBrickInfo("3070b.dat", 1, 1) } },
        { MosaicConfig.BrickTypeT.Brick, new[] { new MosaicBrickInfo("3001.dat", 4, 2), new MosaicBrickInfo("3002.dat", 3, 2), new MosaicBrickInfo("3010.dat", 4, 1),
            new MosaicBrickInfo("3003.dat", 2, 2), new MosaicBrickInfo("3622.dat", 3, 1), new MosaicBrickInfo("3004.dat", 2, 1), new MosaicBrickInfo("3005.dat", 1, 1) } },
    };

    private string m_imagePath;
    private int m_width;
    private int m_height;
    private MosaicConfig.BrickTypeT m_brickType;
    private MosaicConfig.ColorPaletteT m_colorPalette;
    private MosaicConfig m_config;
    private bool m_isMergeParts;
    private bool m_isOptimizePrice;
    private float m_hue;
    private float m_saturation;
    private float m_value;

    /// <summary>
    /// After merging, only cells whose isPartTopLeft is true stand for a part; the cells it covers
    /// keep their colour but add no part or price.
    /// </summary>
    public BrickPixel[,] brickMap;

    public Texture2D TextureOriginalResizedImage { get; private set; }
    public Texture2D TextureScaledImg { get; private set; }
    public Texture2D TexturePreProcessedAfterScaledImg { get; private set; }
    public Texture2D TextureMosaicImg { get; private set; }

    /// <summary>
    /// The price with 1x1 parts only, and after merging.
    /// </summary>
    public double OriginalPrice { get; private set; }
    /// <summary>
    /// With merging off, every opaque cell stays its own 1x1 part, so this equals OriginalPrice.
    /// </summary>
    public double OptimizedPrice { get; private set; }

    /// <summary>
    /// True once the meta info of every mosaic part is loaded; asking queues the missing ones.
    /// </summary>
    public static bool IsBrickInfoReady
    {
        get
        {
            if (BLBrickMetaInfoManager.Instance == null || PartIdInfoManager.Instance == null)
                return false;
            // &= does not stop at the first miss, so every part is asked and every unloaded one
            // gets queued in one pass.
            bool isReady = true;
            foreach (MosaicBrickInfo info in s_brickInfos.Values.SelectMany(infos => infos))
                isReady &= BLBrickMetaInfoManager.Instance.IsBrickMetaInfoLoaded(PartIdInfoManager.Instance.GetBLItemNoFromLDraw(info.partName));
            return isReady;
        }
    }

    public MosaicCreator(string imagePath, int width, int height, MosaicConfig.BrickTypeT brickType, MosaicConfig.ColorPaletteT colorPalette,
        MosaicConfig config, bool isMergeParts, bool isOptimizePrice, float hue, float saturation, float value)
    {
        // Nothing is built here; createMosaic must still be called.
        updateMosaic(imagePath, width, height, brickType, colorPalette, config, isMergeParts, isOptimizePrice, hue, saturation, value);
    }

    /// <summary>
    /// Only keeps the settings; createMosaic builds the mosaic from them. Hue is a multiplier
    /// around 1 that turns the hue by (hue - 1) * 180 degrees; saturation and value scale.
    /// </summary>
    public void updateMosaic(string imagePath, int width, int height, MosaicConfig.BrickTypeT brickType, MosaicConfig.ColorPaletteT colorPalette,
        MosaicConfig config, bool isMergeParts, bool isOptimizePrice, float hue, float saturation, float value)
    {
        m_imagePath = imagePath;
        m_width = width;
        m_height = height;
        m_brickType = brickType;
        m_colorPalette = colorPalette;
        m_config = config;
        m_isMergeParts = isMergeParts;
        m_isOptimizePrice = isOptimizePrice;
        m_hue = hue;
        m_saturation = saturation;
        m_value = value;
    }

    public void createMosaic()
    {
        // The 2x2 size is a placeholder; LoadImage resizes the texture to the picture.
        var original = new Texture2D(2, 2);
        if (m_imagePath == null || !File.Exists(m_imagePath) || !original.LoadImage(File.ReadAllBytes(m_imagePath)))
        {
            Debug.LogError("Failed to load the picture for the mosaic: " + m_imagePath);
            // On failure the earlier textures, brickMap and prices are left as they were.
            return;
        }

        Vector2Int adjustedSize = Mosaic_Preview.GetAdjutedTetureSize(original);
        TextureOriginalResizedImage = Resample(original, new Rect(0, 0, original.width, original.height), adjustedSize.x, adjustedSize.y);
        Object.DestroyImmediate(original);

        // The crop rect counts y from the top; texture rows count from the bottom.
        var area = new Rect(0, 0, adjustedSize.x, adjustedSize.y);
        if (m_config != null && m_config.IsCrop && m_config.CropRect.z > 0 && m_config.CropRect.w > 0)
        {
            Vector4 crop = m_config.CropRect;
            // With an 800x600 adjusted picture and crop (100, 50, 200, 150), the area starts at
            // row 600 - 50 - 150 = 400, giving (100, 400, 200, 150); the casts drop fractions.
            area = new Rect((int)crop.x, adjustedSize.y - (int)crop.y - (int)crop.w, (int)crop.z, (int)crop.w);
        }
        // Scaling to m_width x m_height gives one texel per cell.
        TextureScaledImg = Resample(TextureOriginalResizedImage, area, m_width, m_height);

        TexturePreProcessedAfterScaledImg = new Texture2D(m_width, m_height, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };
        TextureMosaicImg = new Texture2D(m_width, m_height, TextureFormat.RGBA32, false) { filterMode = FilterMode.Point };
        brickMap = new BrickPixel[m_width, m_height];
        OriginalPrice = 0;

        MosaicBrickInfo unitBrick = s_brickInfos[m_brickType].Last();
        for (int x = 0; x < m_width; x++)
        {
            for (int y = 0; y < m_height; y++)
            {
                // brickMap row y = 0 is the top, which is texture row m_height - 1.
                Color color = AdjustHSV(TextureScaledImg.GetPixel(x, m_height - 1 - y));
                TexturePreProcessedAfterScaledImg.SetPixel(x, m_height - 1 - y, color);

                var pixel = new BrickPixel { originalColor = color, isTransparent = color.a < 0.5f, brickPos = new Vector2(x, y) };
                pixel.ldrawColorCodeCIE = ColorLibrary.Instance.GetSimilarColorCodeForColor_CIE(color, m_colorPalette == MosaicConfig.ColorPaletteT.Grayscale);
                // SetPart runs for see-through cells too, so every cell has a part name and a unit
                // price even when it is skipped later.
                SetPart(pixel, unitBrick, false);
                // A see-through cell gets no part.
                pixel.isPartTopLeft = !pixel.isTransparent;
                if (!pixel.isTransparent)
                    OriginalPrice += pixel.UnitPrice;
                brickMap[x, y] = pixel;

                TextureMosaicImg.SetPixel(x, m_height - 1 - y, pixel.isTransparent ? Color.clear : ColorLibrary.Instance.GetColorForLDrawCode(pixel.ldrawColorCodeCIE));
            }
        }

        if (m_isMergeParts)
            MergeParts();

        // Each part counts once, through its top-left cell, at the price SetPart gave it.
        OptimizedPrice = 0;
        foreach (BrickPixel pixel in brickMap)
        {
            if (pixel.isPartTopLeft)
                OptimizedPrice += pixel.UnitPrice;
        }

        // SetPixel changes show only after Apply uploads them.
        TexturePreProcessedAfterScaledImg.Apply();
        TextureMosaicImg.Apply();
    }

    /// <summary>
    /// Walks the cells top-left first and puts the largest part that fits on free cells of one
    /// colour, in either orientation; with price optimizing, only when it costs less than the 1x1
    /// parts it replaces.
    /// </summary>
    private void MergeParts()
    {
        // Cells are visited top row first, left to right, so a part placed at (x, y) only reaches
        // right and down into cells not yet visited.
        var used = new bool[m_width, m_height];
        MosaicBrickInfo[] infos = s_brickInfos[m_brickType];
        for (int y = 0; y < m_height; y++)
        {
            for (int x = 0; x < m_width; x++)
            {
                BrickPixel pixel = brickMap[x, y];
                if (used[x, y] || pixel.isTransparent)
                    continue;

                foreach (MosaicBrickInfo info in infos)
                {
                    bool isPlaced = false;
                    // The second try swaps width and height; for square parts it repeats the first
                    // and is rotated in name only when the sides differ.
                    for (int rotate = 0; rotate < 2 && !isPlaced; rotate++)
                    {
                        int w = rotate == 0 ? info.SizeX : info.SizeY;
                        int h = rotate == 0 ? info.SizeY : info.SizeX;
                        if (!CanCover(used, x, y, w, h, pixel.ldrawColorCodeCIE, out double unitsPrice))
                            continue;
                        double price = GetUnitPrice(info, pixel.ldrawColorCodeCIE);
                        // A 2x1 part priced 0.10 over two 1x1 cells at 0.04 each (0.08) is
                        // skipped, and smaller parts are tried. A 1x1 part is never skipped and
                        // always fits its own free cell, so every opaque cell ends up covered. An
                        // unknown price of 0 on either side lets the merge go ahead.
                        if (m_isOptimizePrice && w * h > 1 && price > 0 && unitsPrice > 0 && price >= unitsPrice)
                            continue;

                        for (int i = x; i < x + w; i++)
                        {
                            for (int j = y; j < y + h; j++)
                            {
                                used[i, j] = true;
                                // This clears the flag on the new part's own cell too; it is set
                                // back on that cell once the loop ends.
                                brickMap[i, j].isPartTopLeft = false;
                            }
                        }
                        SetPart(pixel, info, rotate == 1 && info.SizeX != info.SizeY);
                        // A part's origin is its centre.
                        pixel.brickPos = new Vector2(x + (w - 1) / 2f, y + (h - 1) / 2f);
                        pixel.isPartTopLeft = true;
                        isPlaced = true;
                    }
                    if (isPlaced)
                        break;
                }
            }
        }
    }

    private bool CanCover(bool[,] used, int x, int y, int w, int h, int colorCode, out double unitsPrice)
    {
        unitsPrice = 0;
        // A part that would run past the right or bottom edge is refused before any cell is read.
        if (x + w > m_width || y + h > m_height)
            return false;
        for (int i = x; i < x + w; i++)
        {
            for (int j = y; j < y + h; j++)
            {
                BrickPixel cell = brickMap[i, j];
                if (used[i, j] || cell.isTransparent || cell.ldrawColorCodeCIE != colorCode)
                    return false;
                // Free cells still carry their 1x1 price from createMosaic, so this is what those
                // cells cost as single parts.
                unitsPrice += cell.UnitPrice;
            }
        }
        return true;
    }

    private void SetPart(BrickPixel pixel, MosaicBrickInfo info, bool isRotated)
    {
        pixel.partName = info.partName;
        pixel.nWidth = (short)(isRotated ? info.SizeY : info.SizeX);
        pixel.nHeight = (short)(isRotated ? info.SizeX : info.SizeY);
        pixel.IsRotated = isRotated;
        // After a merge this replaces the cell's 1x1 price with the whole part's price, which
        // OptimizedPrice then counts once.
        pixel.UnitPrice = GetUnitPrice(info, pixel.ldrawColorCodeCIE);
    }

    /// <summary>
    /// The average new sale price in the user's currency; 0 while it is unknown.
    /// </summary>
    private static double GetUnitPrice(MosaicBrickInfo info, int ldrawColorCode)
    {
        // The cache sits on the shared MosaicBrickInfo, one price per LDraw colour code.
        info.UnitPrice ??= new Dictionary<int, double>();
        if (info.UnitPrice.TryGetValue(ldrawColorCode, out double price))
            return price;

        string blItemNo = PartIdInfoManager.Instance?.GetBLItemNoFromLDraw(info.partName);
        // Returning before the cache write means a price that could not be looked up is asked
        // again on the next call.
        if (blItemNo == null || BLBrickMetaInfoManager.Instance == null)
            return 0;
        var priceInfo = BLBrickMetaInfoManager.Instance.GetBLBrickPriceInfo(blItemNo, ColorLibrary.Instance.GetBLColorIdFromLDrawId(ldrawColorCode));
        if (priceInfo == null)
            return 0;
        // A NewSold of 0 or less is cached as 0, which the merge rule treats as unknown.
        price = priceInfo.NewSold > 0 ? priceInfo.NewSold : 0;
        info.UnitPrice[ldrawColorCode] = price;
        return price;
    }

    private Color AdjustHSV(Color color)
    {
        Color.RGBToHSV(color, out float h, out float s, out float v);
        // With m_hue 1.5 the hue moves by 0.25 of a turn; a hue of 0.9 becomes 1.15, which Repeat
        // wraps to 0.15.
        h = Mathf.Repeat(h + (m_hue - 1f) / 2f, 1f);
        Color result = Color.HSVToRGB(h, Mathf.Clamp01(s * m_saturation), Mathf.Clamp01(v * m_value));
        // Alpha is carried over unchanged because createMosaic decides transparency from it.
        result.a = color.a;
        return result;
    }

    /// <summary>
    /// Samples the source area bilinearly into a new texture of the given size.
    /// </summary>
    private static Texture2D Resample(Texture2D source, Rect area, int width, int height)
    {
        var result = new Texture2D(width, height, TextureFormat.RGBA32, false);
        var pixels = new Color[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Each target texel samples the centre of its share of the area; squeezing an area
                // 200 wide into 50 cells puts x = 0 at area.x + 2, divided by the source width to
                // get u.
                float u = (area.x + (x + 0.5f) * area.width / width) / source.width;
                float v = (area.y + (y + 0.5f) * area.height / height) / source.height;
                pixels[y * width + x] = source.GetPixelBilinear(u, v);
            }
        }
        result.SetPixels(pixels);
        result.Apply();
        return result;
    }
}

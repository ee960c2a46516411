/*
 * Central color lookup that converts between LDraw color codes and other schemes: BL ids, LDD ids,
 * custom RGB strings and Unity Color values. It returns StudioColor records, family colors, price
 * colors and a set of fixed UI colors. It also picks similar color codes for a Color in YUV, RGB
 * or CIE space. Custom definitions can be loaded from user local paths and are cached at a
 * reported file path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Script.Supports
{
    public interface IColorLibrary
    {
        bool IsLoaded { get; }
        string CachedCustomColorDefinitionFilePath { get; }
        Color ColorForCollision { get; }
        Color DefaultDisableColor { get; }
        /// <summary>
        /// The edge-color defaults have setters; the other fixed UI colors are read-only.
        /// </summary>
        Color DefaultEdgeColor { get; set; }
        Color DefaultEdgeColorForBlack { get; set; }
        Color DefaultDisableEdgeColor { get; set; }
        Color DefaultTransparentEdgeColor { get; set; }
        Color DefaultInsTransparentEdgeColor { get; set; }
        Color Cyan { get; }
        Color HyperLink { get; }
        Color LightCyan { get; }
        Color VeryLightCyan { get; }
        Color Green { get; }
        Color Red { get; }
        Color White { get; }
        Dictionary<StudioColor.ColorFamilyT, List<StudioColor>> ColorFamilyDic { get; }

        Dictionary<int, Color> GetLDrawColorCodeToColorDic();
        bool LoadCustomColorDefinitionFromUserLocalPaths();
        int GetBLColorIdFromLDrawId(int lDrawColorCode);
        int GetLDrawColorCodeFromLDDId(int lddColorId);
        int GetLDrawColorCodeForCustomColor(string rgbValue);
        int GetLDrawColorCodeFromBLId(int blColorId);
        int GetLDrawCodeForColor(Color color);
        ICollection GetLDrawColors();
        /// <summary>
        /// There are two category-name index lookups, and the second is meant for sorting.
        /// </summary>
        int IndexOfCategoryName(string name);
        int IndexOfCategoryNameForSort(string name);
        StudioColor GetStudioColorForLDrawCode(int lDrawColorCode);
        StudioColor GetStudioColor(int studioColorCode);
        Color GetColorForFamily(StudioColor.ColorFamilyT type);
        Color GetColorForLDrawCode(int lDrawColorCode);
        Color GetColorForPrice(float price);
        int GetSimilarColorCodeForColor_YUV(Color color);
        int GetSimilarColorCodeForColor_RGB(Color color);
        /// <summary>
        /// CIE matching takes extra options: onlyUseGrayColor, an optional majorColorCodeList that
        /// is null by default, and a threshold that defaults to 0.
        /// </summary>
        int GetSimilarColorCodeForColor_CIE(Color color, bool onlyUseGrayColor = false, List<int> majorColorCodeList = null, float threshold = 0f);
    }
}

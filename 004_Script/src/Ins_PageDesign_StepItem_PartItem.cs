using UnityEngine;

/// <summary>
/// One entry of a step's parts list: the part's picture, how many the step adds, and a mark for a
/// colour of a special material.
/// </summary>
public class Ins_PageDesign_StepItem_PartItem : MonoBehaviour
{
    private const int MaterialMarkSize = 8;

    public UITexture m_Texture;
    public UILabel m_Count;
    public UISprite m_Material;

    public LDrawPart Part { get; set; }
    public int Count { get; set; }
    public int ComponentScale { get; set; } = 1;

    public void UpdateAll()
    {
        m_Texture.mainTexture = RenderTextureGenerator.makeTexture(Part, m_Texture.width, m_Texture.height, true);
        m_Count.text = Count + "x";
        updateMaterial(m_Material, Part, 1f, ComponentScale);
    }

    /// <summary>
    /// Shows the mark of the part's colour category (transparent, chrome, pearl ...) and hides it for
    /// a solid colour; the mark grows with the part's scale.
    /// </summary>
    public static void updateMaterial(UISprite material, LDrawPart part, float scale, int componentScale)
    {
        if (material == null)
            return;
        var category = part.LDrawColor.CategoryName;
        var isShown = !string.IsNullOrEmpty(category) && category != "Solid";
        material.gameObject.SetActive(isShown);
        if (!isShown)
            return;
        material.spriteName = "material_" + category.ToLowerInvariant();
        material.width = material.height = Mathf.RoundToInt(MaterialMarkSize * scale * componentScale);
    }
}

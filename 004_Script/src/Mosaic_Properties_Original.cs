/*
 * Syncs the crop-area controls of the mosaic properties panel with the current MosaicConfig and
 * writes user edits back into it. UpdateContents reads the config into the controls, and the
 * handlers wired in Start change the config. Each handler first snapshots the config with
 * WriteToString, edits it, then calls NotifyChanged with that earlier string. CropRect holds x, y,
 * width, height in components 0 to 3, and width/height picks between the landscape and portrait
 * ratio lists. Current is set in Awake, and Start uses Mosaic_Preview.Current, so both panels must
 * exist before Start runs.
 */
using UnityEngine;
using Script.UI_Script;


public class Mosaic_Properties_Original : MonoBehaviour
{
    public static Mosaic_Properties_Original Current;

    public SBTabControl m_TabControl_AreaTab;
    public SBTabControl m_TabControl_AreaOrientation;
    public SBPopupListRoot m_PopUpListRoot_AreaRatio;
    public DropDownList m_DropDown_AreaRatio;

    public GameObject m_GameObject_AreaRatio_Disable;
    public GameObject m_GameObject_AreaOrientation_Disable;
    
    //current opened config
    private MosaicConfig m_LastConfig;

    private MosaicCreator tempCreator;

    /// <summary>
    /// A null config reuses the last one, so the controls can be refreshed after a handler has
    /// changed the stored config.
    /// </summary>
    public void UpdateContents(Texture2D texture, MosaicConfig config = null)
    {
        if (config != null)
        {
            m_LastConfig = config;
        }
        // Nothing is updated until a config has been given once and a texture is present.
        if (m_LastConfig == null ||
            texture == null)
            return;

        // Tab index 1 means crop and index 0 means the whole image; the Start handler uses the
        // same mapping.
        m_TabControl_AreaTab.SetActiveTab(m_LastConfig.IsCrop ? 1 : 0, false);

        if (m_LastConfig.IsCrop==true) //crop
        {
            m_GameObject_AreaRatio_Disable.SetActive(false);
            m_GameObject_AreaOrientation_Disable.SetActive(false);

            //init default crop area size and position
            if (m_LastConfig.CropRect == Vector4.zero)
            {
                // A zero rect means no crop area yet, so it becomes the largest square at the
                // origin. For example, an adjusted size of 800x600 gives (0, 0, 600, 600).
                Vector2Int textureSize = Mosaic_Preview.GetAdjutedTetureSize(texture);
                int initialSize = Mathf.Min(textureSize.x, textureSize.y);

                m_LastConfig.CropRect = new Vector4(0, 0, initialSize, initialSize);
            }

            Mosaic_Preview.Current.mosaic_CropRect.gameObject.SetActive(true);
            Mosaic_Preview.Current.mosaic_CropRect.UpdatePositionAndSize(m_LastConfig);


            // Width over height. For example, a 1200x800 rect gives 1.5, which picks the landscape
            // list and the "3:2" label.
            var aspectratio = 1.0f * m_LastConfig.CropRect[2] / m_LastConfig.CropRect[3];

            // A ratio of exactly 1 falls in this branch, so a square rect uses the landscape list
            // and orientation tab 0.
            if (Vertex.FastCompare(aspectratio,1.0f) >= 0)
            {
                m_PopUpListRoot_AreaRatio.subItems.Clear();
                m_PopUpListRoot_AreaRatio.subItems.Add("1:1");
                m_PopUpListRoot_AreaRatio.subItems.Add("3:2");
                m_PopUpListRoot_AreaRatio.subItems.Add("4:3");
                m_PopUpListRoot_AreaRatio.subItems.Add("16:9");
                m_PopUpListRoot_AreaRatio.subItems.Add("Custom");

                m_TabControl_AreaOrientation.SetActiveTab(0, false);

                // The custom flag takes priority, so a rect that happens to be 1:1 still shows
                // "Custom" if the user chose it.
                if (m_LastConfig.IsCustomRatio==true)
                {
                    m_DropDown_AreaRatio.SetText("Custom");
                }
                else if (Vertex.FastApproximately(aspectratio, 1.0f))
                {
                    m_DropDown_AreaRatio.SetText("1:1");
                }
                else if (Vertex.FastApproximately(aspectratio, 1.5f)==true)
                {
                    m_DropDown_AreaRatio.SetText("3:2");
                }
                else if (Vertex.FastApproximately(aspectratio, 1.3333334f))
                {
                    m_DropDown_AreaRatio.SetText("4:3");
                }
                else if (Vertex.FastApproximately(aspectratio, 1.7777778f))
                {
                    m_DropDown_AreaRatio.SetText("16:9");
                }
                else
                {
                    m_DropDown_AreaRatio.SetText("Custom");
                }
            }
            else
            {
                // Portrait list, which mirrors the landscape ratios with width and height swapped.
                m_PopUpListRoot_AreaRatio.subItems.Clear();
                m_PopUpListRoot_AreaRatio.subItems.Add("1:1");
                m_PopUpListRoot_AreaRatio.subItems.Add("2:3");
                m_PopUpListRoot_AreaRatio.subItems.Add("3:4");
                m_PopUpListRoot_AreaRatio.subItems.Add("9:16");
                m_PopUpListRoot_AreaRatio.subItems.Add("Custom");

                m_TabControl_AreaOrientation.SetActiveTab(1, false);

                if (m_LastConfig.IsCustomRatio==true)
                {
                    m_DropDown_AreaRatio.SetText("Custom");
                }
                else if (Vertex.FastApproximately(aspectratio, 1.0f))
                {
                    m_DropDown_AreaRatio.SetText("1:1");
                }
                else if (Vertex.FastApproximately(aspectratio, 2.0f/3.0f))
                {
                    m_DropDown_AreaRatio.SetText("2:3");
                }
                else if (Vertex.FastApproximately(aspectratio, 3.0f/4.0f))
                {
                    m_DropDown_AreaRatio.SetText("3:4");
                }
                else if (Vertex.FastApproximately(aspectratio, 9.0f/16.0f))
                {
                    m_DropDown_AreaRatio.SetText("9:16");
                }
                else
                {
                    m_DropDown_AreaRatio.SetText("Custom");
                }
            }
        }
        else 
        {
            // With no crop, the ratio and orientation controls are covered by their disable
            // objects, and the dropdown shows "-" in place of a ratio.
            Mosaic_Preview.Current.mosaic_CropRect.gameObject.SetActive(false);
            m_GameObject_AreaRatio_Disable.SetActive(true);
            m_GameObject_AreaOrientation_Disable.SetActive(true);

            m_DropDown_AreaRatio.SetText("-");
        }
    }

    /// <summary>
    /// Reshapes the crop rect for the chosen ratio from the last menu item in the history, keeping
    /// x and y. Landscape ratios keep the width and derive the height, and portrait ratios keep the
    /// height and derive the width.
    /// </summary>
    private void OnAspectRatioItemSelected(System.Collections.Generic.List<SBMenuItem> history)
    {
        if (m_LastConfig == null)
            return;

        // Taken before any edit, so NotifyChanged gets the state as it was before this change.
        var oldvalueString = m_LastConfig.WriteToString();

        var item = history[history.Count - 1];

        // Cleared first, so only the default branch leaves it set.
        m_LastConfig.IsCustomRatio = false;

        //change aspect ratio by scale width
        switch (item.OriginalText)
        {
            case "1:1":
                m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1],
                    m_LastConfig.CropRect[2], m_LastConfig.CropRect[2]);
                break;

            case "3:2":
                m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1],
                    m_LastConfig.CropRect[2],
                    Mathf.RoundToInt(m_LastConfig.CropRect[2] * 2.0f / 3.0f));
                break;
            case "4:3":
                m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1],
                    m_LastConfig.CropRect[2],
                    Mathf.RoundToInt(m_LastConfig.CropRect[2] * 3.0f / 4.0f));
                break;
            // For example, a width of 640 gives a height of RoundToInt(360) = 360.
            case "16:9":
                m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1],
                    m_LastConfig.CropRect[2],
                    Mathf.RoundToInt(m_LastConfig.CropRect[2] * 9.0f / 16.0f));
                break;


            case "2:3":
                // For example, a height of 900 gives a width of RoundToInt(600) = 600.
                m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1],
                    Mathf.RoundToInt(m_LastConfig.CropRect[3] * 2.0f / 3.0f),
                    m_LastConfig.CropRect[3]);
                break;
            case "3:4":
                m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1],
                    Mathf.RoundToInt(m_LastConfig.CropRect[3] * 3.0f / 4.0f),
                    m_LastConfig.CropRect[3]);
                break;
            case "9:16":
                m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1],
                    Mathf.RoundToInt(m_LastConfig.CropRect[3] * 9.0f / 16.0f),
                    m_LastConfig.CropRect[3]);
                break;

            // "Custom", or any text that matches no case, keeps the rect as it is and only marks
            // the ratio as custom.
            default: //custom
                m_LastConfig.IsCustomRatio = true;
                break;
        }


        m_LastConfig.NotifyChanged(true, oldvalueString);
    }

    /// <summary>
    /// Index 0 is landscape and index 1 is portrait. Width and height are swapped only when the
    /// rect's current shape differs from the chosen tab.
    /// </summary>
    private void OnOrientationChanged(int index)
    {
        if (m_LastConfig == null)
            return;

        var oldvalueString = m_LastConfig.WriteToString();

        var aspectratio = 1.0f*m_LastConfig.CropRect[2]/m_LastConfig.CropRect[3];

        // A square counts as landscape, so choosing portrait swaps it, which leaves it the same
        // size. For example, 400x300 with index 1 becomes 300x400.
        if ((aspectratio>=1.0f && index==1) ||
            (aspectratio<1.0f && index==0))
        {
            m_LastConfig.CropRect = new Vector4(m_LastConfig.CropRect[0], m_LastConfig.CropRect[1],
                m_LastConfig.CropRect[3],
                m_LastConfig.CropRect[2]);
        }

        // Reached even when nothing was swapped.
        m_LastConfig.NotifyChanged(true, oldvalueString);
    }

    private void Start()
    {
        m_TabControl_AreaTab.onActived += index =>
        {
            if (m_LastConfig == null)
                return;

            var oldvalueString = m_LastConfig.WriteToString();

            // Only the flag changes here; the rect stays in the config.
            m_LastConfig.IsCrop = index==1;
            m_LastConfig.NotifyChanged(true, oldvalueString);
        };

        Mosaic_Preview.Current.mosaic_CropRect.onChanged += () =>
        {
            if (m_LastConfig == null)
                return;

            var oldvalueString = m_LastConfig.WriteToString();

            // The preview's crop rect writes its position and size into the config. This notifies
            // with false, where the other handlers pass true.
            Mosaic_Preview.Current.mosaic_CropRect.ExtractPositionAndSize(m_LastConfig);
            m_LastConfig.NotifyChanged(false, oldvalueString);
        };

        m_PopUpListRoot_AreaRatio.onSelectMenuItemWithHistory += OnAspectRatioItemSelected;

        m_TabControl_AreaOrientation.onActived += OnOrientationChanged;
    }

    void Awake()
    {
        Current = this;
    }
}

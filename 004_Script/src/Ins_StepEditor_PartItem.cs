/*
 * Shows one part of a step card as a UI item with a thumbnail, a name and a selectable background.
 * Property setters only raise dirty flags, and Update applies them once Start has gathered the
 * child widgets. Pressing the item changes the selection, and hovering sets the pointed-at brick.
 * For a selected user-level submodel, two buttons either open its steps or release its parts. A
 * popup menu entry lets the user edit the part's thumbnail angle.
 */
using UnityEngine;
using Cysharp.Threading.Tasks;

public class Ins_StepEditor_PartItem : MonoBehaviour, Ins_IStepEditor_PartItem
{
    private SBButton m_background;
    private bool m_isNeedUpdate;
    private bool m_isNeedUpdateSelectionState;
    private bool m_isSelected;
    private bool m_isStarted;
    private UILabel m_name;
    private Ins_StepEditor_PartItemMeta m_partItemMeta;
    private SBButton m_release;
    private UITexture m_texture;
    private SBButton m_viewSteps;

    [SerializeField] private SBPopupListRoot PopUpListRoot = null;

    public bool IsSelected
    {
        get => m_isSelected;
        // Changing selection only raises a flag; Update redraws the state on the next frame.
        set
        {
            if (m_isSelected == value)
            {
                return;
            }

            m_isSelected = value;
            m_isNeedUpdateSelectionState = true;
        }
    }

    public Transform Transform => transform;

    public Ins_StepEditor_PartItemMeta PartItemMeta
    {
        get => m_partItemMeta;
        set
        {
            if (m_partItemMeta == value)
            {
                return;
            }

            m_partItemMeta = value;
            // Setting null does not request an update, so the old visuals stay until a new meta
            // arrives.
            if (m_partItemMeta != null)
            {
                m_isNeedUpdate = true;
            }
        }
    }
    public Ins_StepEditor_StepCardItem ParentStepItem { get; set; }
    public bool IsNeedUpdate
    {
        set => m_isNeedUpdate = value;
    }
    /// <summary>
    /// Returns false before Start has run, because the widget references are still unset then.
    /// </summary>
    public bool UpdateAll()
    {
        if (!m_isStarted)
        {
            return false;
        }

        UpdateTexture();
        UpdateName();

        UpdateSelectionState();

        return true;
    }
    
    private void OnHover(bool isOver)
    {
        // A selected item only updates the pointed-at brick and leaves its Pressed background
        // alone.
        if (this.PartItemMeta.Part.IsSelected)
        {
            if (isOver)
            {
                SelectionManager.Instance.PointingBrickInfo = new Script.Supports.PointingBrickInfo(PartItemMeta.Part, null, null, default(Vector3));
            }
            return;
        }

        if (isOver)
        {
            SelectionManager.Instance.PointingBrickInfo = new Script.Supports.PointingBrickInfo(PartItemMeta.Part, null, null, default(Vector3));

            if (!this.PartItemMeta.Part.IsSelected)
                m_background.SetState(SBButtonColor.State.Hover, false);
        }
        else
        {
            var pointing = SelectionManager.Instance.PointingBrickInfo;
            // The pointer is cleared only if it still targets this part, so a neighbour that took
            // it over is not wiped.
            if (pointing.PointingBrick == PartItemMeta.Part)
            {
                SelectionManager.Instance.PointingBrickInfo = default;

                if (!this.PartItemMeta.Part.IsSelected)
                    m_background.SetState(SBButtonColor.State.Normal, false);
            }
        }
    }

    public void Start()
    {
        this.getComponents();
        this.initEventHandler();

        this.m_isStarted = true;
    }

    /// <summary>
    /// The prefab must have children named Texture, Name, Background, ViewSteps and Release.
    /// </summary>
    private void getComponents()
    {
        this.m_texture = this.transform.Find("Texture").GetComponent<UITexture>();
        this.m_name = this.transform.Find("Name").GetComponent<UILabel>();
        this.m_background = this.transform.Find("Background").GetComponent<SBButton>();
        this.m_viewSteps = this.transform.Find("ViewSteps").GetComponent<SBButton>();
        this.m_release = this.transform.Find("Release").GetComponent<SBButton>();
    }

    private void initEventHandler()
    {
        base.GetComponent<UIEventListener>().onPress = (gameObject, state) =>
        {
            if (state)
            {
                // Pressing an already selected item does nothing, which keeps a multi-selection
                // intact.
                if (this.IsSelected)
                {
                    return;
                }

                // Without Ctrl or Command the press replaces the selection; with either key held
                // it adds to it.
                if (Ins_KeyboardShortCutManager.IsCommand == false && Ins_KeyboardShortCutManager.IsCtrl == false)
                {
                    SelectionManager.Instance.clearSelection();
                }

                SelectionManager.Instance.addToSelection(this.PartItemMeta.Part);
            }
        };
        EventDelegate.Add(this.m_viewSteps.onClick, () =>
        {
            if (InstructionModeUIManager.Current != null)
            {
                // Opens the submodel in the editor by making the part's model active.
                Ins_StepEditor.Current.ActiveModel = this.PartItemMeta.Part.Model;
            }
        });
        EventDelegate.Add(this.m_release.onClick, () =>
        {
            // Syncs the loaded file's active model before moving the submodel's parts out. The
            // Shift state is passed through, and afterwards the step's views are refreshed.
            Script.Services.LoadedFileService.Instance.LoadedFile.ActiveModel = Ins_StepEditor.Current.ActiveModel;
            BelleMexWrapper.Instance.partsOutSubmodel(PartItemMeta.Part, false, Ins_KeyboardShortCutManager.IsShift, true);
            SelectionManager.Instance.clearSelection();

            Ins_StepEditor.Current.NotifyCurrentStepModified();
        });

        if (PopUpListRoot != null)
        {
            PopUpListRoot.onSelectMenuItem += OnSelectMenuItem;
        }
    }

    private void OnSelectMenuItem(SBMenuItem item)
    {
        // The menu entry is matched by its text, so renaming the item would stop this branch from
        // running.
        if (item.OriginalText == "Thumbnail angle")
        {
            var list = new System.Collections.Generic.List<PartInfo>();

            var part = m_partItemMeta.Part.Model.PartInfo;
            if (part == null)
            {
                // Parts without their own info fall back to a custom preview-angle record looked
                // up by part name, with the model's description copied in.
                part = PartIdInfoManager.Instance.GetCustomPreviewAngleFromLDrawItemNo(m_partItemMeta.Part.PartName);
                part.description = m_partItemMeta.Part.Model.Description;
            }
            list.Add(part);

            var win = PartsThumbnailAngleSettingWindow.Instantiate(list, ModelLibrary.Instance);
            // On save, the angles are stored and the cached thumbnail is dropped; the next Update
            // then renders a fresh texture.
            win.onClickSave += () =>
            {
                PartIdInfoManager.Instance.SetCustomPreviewAngle(list);
                m_isNeedUpdate = true;
                RenderTextureGenerator.ClearTextureCache(m_partItemMeta.Part);
            };
        }
    }

    private void UpdateSelectionState()
    {
        this.m_background.SetState(IsSelected ? SBButtonColor.State.Pressed : SBButtonColor.State.Normal, false);
        // The submodel buttons show only for a selected user-level submodel.
        var active = this.IsSelected && this.PartItemMeta.Part.Model.IsUserLevelSubModel;
        this.m_viewSteps.gameObject.SetActive(active);
        this.m_release.gameObject.SetActive(active);
    }

    private void UpdateTexture()
    {
        if (PartItemMeta != null)
        {
            // The thumbnail is rendered at the texture widget's current width and height.
            var tex = RenderTextureGenerator.makeTexture(this.PartItemMeta.Part, m_texture.width, m_texture.height);
            m_texture.mainTexture = tex;
        }

        if (!m_texture.gameObject.activeSelf)
            m_texture.gameObject.SetActive(true);
    }

    private void UpdateName()
    {
        if (this.PartItemMeta == null)
        {
            return;
        }

        var model = PartItemMeta.Part.Model;
        if (model.IsUserLevelSubModel)
        {
            this.m_name.text = model.ModelName;
            this.m_name.gameObject.SetActive(true);
        }
        else
        {
            this.m_name.text = "";
            this.m_name.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (this.m_isNeedUpdate)
        {
            // A full update already includes the selection state, so both flags are cleared before
            // it runs.
            this.m_isNeedUpdate = false;
            this.m_isNeedUpdateSelectionState = false;
            this.UpdateAll();
        }

        if (this.m_isNeedUpdateSelectionState)
        {
            this.m_isNeedUpdateSelectionState = false;
            this.UpdateSelectionState();
        }
    }
}

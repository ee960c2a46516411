/*
 * Wires up a page-design toolbar: zoom buttons, a percentage zoom field, a page-setup button and
 * an export button. Zenject calls Init to supply the zoom controller, the factories and the render
 * extension before Start registers the handlers, which depend on them. The zoom field and
 * controller are kept in step in both directions. The controller's ZoomValueChanged event rewrites
 * the field, and submitting or leaving the field pushes its value back. Export builds one hidden
 * page item for rendering on first use and reuses it. After the export dialog is confirmed, it
 * starts a PDF or PNG render coroutine over the chosen pages.
 */
using System.Collections.Generic;
 using Script;
using UnityEngine;

public class Ins_PageDesign_ToolBar : MonoBehaviour
{
    [SerializeField, Tooltip("UI Prefab for items to be displayed on page view for rendering only")]
    private GameObject _pageItemForRenderPrefab;

    private Ins_PageSetupDialog_Factory _pageSetupDialogPrefabFactory;
    private IZoomController _insPageDesignZoomController;
    private Ins_PageDesign_PageItem_Factory _pageItemPrefabFactory;
    private Ins_RenderTextureWorldExtension _renderTextureWorldExtension;

    /// <summary>
    /// Hidden render-only page item, created on the first export and reused on later exports.
    /// </summary>
    private Ins_PageDesign_PageItem _pageItem;

    [SerializeField] private SBButton button_ZoomIn;
    [SerializeField] private UIInput input_ZoomValue;
    [SerializeField] private SBButton button_ZoomOut;
    [SerializeField] private SBButton button_PageSetup;
    [SerializeField] private SBButton button_Export;

    [Zenject.Inject]
    public void Init(Ins_PageSetupDialog_Factory pageSetupDialogPrefabFactory,
                     IZoomController insPageDesignZoomController,
                     Ins_PageDesign_PageItem_Factory pageItemPrefabFactory,
                     Ins_RenderTextureWorldExtension renderTextureWorldExtension)
    {
        _pageSetupDialogPrefabFactory = pageSetupDialogPrefabFactory;
        _insPageDesignZoomController = insPageDesignZoomController;
        _pageItemPrefabFactory = pageItemPrefabFactory;
        _renderTextureWorldExtension = renderTextureWorldExtension;
    }

    private void InitEventHandler()
    {
        // 목표물의 이벤트에 이벤트 핸들러 등록
        EventDelegate.Add(button_ZoomIn.onClick,
            () => { _insPageDesignZoomController.TryZoomIn(); });

        EventDelegate.Add(button_ZoomOut.onClick,
            () => { _insPageDesignZoomController.TryZoomOut(); });

        EventDelegate.Add(input_ZoomValue.onSubmit, HandleZoomInputFieldChanged);
        EventDelegate.Add(input_ZoomValue.onDeselected, HandleZoomInputFieldChanged);

        _insPageDesignZoomController.ZoomValueChanged += UpdateZoomInputField;

        EventDelegate.Add(button_Export.onClick, HandleClickExport);

        EventDelegate.Add(button_PageSetup.onClick,
            () =>
            {
                _pageSetupDialogPrefabFactory.Create();
            });

    }

    private void UpdateZoomInputField()
    {
        // Shows the controller's factor as a rounded percentage, so 1.254 becomes "125%".
        input_ZoomValue.value = $"{Mathf.RoundToInt(_insPageDesignZoomController.ZoomValue * 100f)}%";
    }

    private void HandleZoomInputFieldChanged()
    {
        // Accepts the value with or without a percent sign: "150%" and "150" both give 1.5.
        if (float.TryParse(input_ZoomValue.value.Replace("%", ""), out var newValue)){
            newValue /= 100;
        } else {
            // Unparseable text falls back to a factor of 1, i.e. 100%.
            newValue = 1; // invalid 
        }

        // Zooming goes through TrySetZoomValue, so the controller decides whether the value is
        // applied.
        _insPageDesignZoomController.TrySetZoomValue(newValue);
    }

    private void CreateExportPageItem(){
        // Builds the item from the serialized render-only prefab. It is placed under the object
        // named PanelForOverlay when that exists, and otherwise keeps the parent the factory gave
        // it.
        var pageItem = _pageItemPrefabFactory.Create(_pageItemForRenderPrefab).gameObject;
        var panelOverlay = GameObject.Find("PanelForOverlay");
        if (panelOverlay != null){
            pageItem.transform.SetParent(panelOverlay.transform);
        }
        pageItem.transform.localScale = Vector3.one;
        pageItem.transform.localPosition = Vector3.zero;
        var script = pageItem.GetComponent<Ins_PageDesign_PageItem>();
        script.IsForRendering = true; // 렌더링 전용. 항상 비활성화 되어 있는 상태이며, 카메라 렌더 전에 컨텐츠를 로드하여 출력하게 한다.
        // Start is called directly so the item is set up before being deactivated, since an
        // inactive object would not receive Unity's own Start call.
        script.Start();
        pageItem.SetActive(false);

        _pageItem = script;
    }

    public void HandleClickExport()
    {
        // Only the first export creates the render item; later exports reuse the cached one.
        if (_pageItem == null){
            CreateExportPageItem();
        }

        Ins_ExportDialog.Instantiate().onSubmit = (ret, path, pages) => 
        {
            if (!ret){
                return;
            }

            InstructionMakerPref exportConfig = Preferences.Instance.InstructionMakerPref;
            List<Ins_PageDesign_PageItemMeta> exportMetaList;

            // A null page list means export every page. Otherwise each entry is an index into the
            // current card list's metadata, taken in the given order.
            if (pages == null){
                exportMetaList = Ins_PageDesign_PageCardList.Current.PageItemMetaList;
            }
            else{
                var allMetaList = Ins_PageDesign_PageCardList.Current.PageItemMetaList;
                exportMetaList = new List<Ins_PageDesign_PageItemMeta>();
                foreach (var page in pages){
                    exportMetaList.Add(allMetaList[page]);
                }
            }

            // Any format other than "pdf" is exported as PNG. Both paths cap the size multiplier at
            // the maximum for the current paper size; a multiplier of 8 with a maximum of 4 renders
            // at 4.
            if (exportConfig.ExportFormat.Equals("pdf")){
                StartCoroutine(_renderTextureWorldExtension.RenderInsPagesAsPdf_CO(
                    path,
                    Mathf.Min(exportConfig.ExportSize, exportConfig.MaxExportSizeForCurrentPaperSize),
                    _pageItem,
                    exportMetaList));

            } else {
                StartCoroutine(_renderTextureWorldExtension.RenderInsPagesAsPng_CO(
                    path, 
                    Mathf.Min(exportConfig.ExportSize, exportConfig.MaxExportSizeForCurrentPaperSize), 
                    exportConfig.ExportFormatIsTransBg,
                    _pageItem,
                    exportMetaList));
            }
        };

    }

    /// <summary>
    /// Handlers are registered here, after injection has supplied the zoom controller. The field is
    /// then filled once so it shows the current zoom before any change event fires.
    /// </summary>
    private void Start()
    {
        InitEventHandler();
        UpdateZoomInputField();
    }

}

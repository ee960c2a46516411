/*
 * Shows one COLLADA export options dialog and reports the user's choice back through onSubmit.
 * Instantiate builds it, or returns the live one. Start loads the saved config and syncs three
 * pairs of radio-style buttons; each pair's click handlers set one boolean in colladaExportConfig
 * and sync that pair again. Export, Cancel and Close invoke onSubmit and then destroy the object,
 * and its OnDestroy saves the config.
 */
using UnityEngine;

public class ColladaExportDialog : MonoBehaviour
{
  /// <summary>
  /// export is true only from the Export button; Cancel and Close both pass false along with the
  /// same config.
  /// </summary>
  public delegate void ReturnDelegate(bool export, Script.UI_Script.Exporter.ColladaExportConfig config);

  public ReturnDelegate onSubmit;

  public Script.UI_Script.Exporter.ColladaExportConfig colladaExportConfig;

  private static string _defaultPrefabPath = "Dialogs/Collada_ExportDialog";
  private static GameObject _prefab;
  public static ColladaExportDialog current = null;

  public SBButton includeStudLogoButton;
  public SBButton notIncludeStudLogoButton;
  public SBButton CWButton;
  public SBButton CCWButton;
  public SBButton RightHandedButton;
  public SBButton LeftHandedButton;
  public SBButton exportButton;
  public SBButton cancelButton;
  public SBButton closeButton;

  public static ColladaExportDialog Instantiate()
  {
    // Unity's overloaded null check treats a destroyed dialog as null, so after the previous
    // dialog closes a new one is built instead of returning the dead reference.
    if (current != null)
    {
      return current;
    }

    var root = GameObject.Find("PanelForOverlayDepth1");

    // The prefab is loaded from Resources once and kept in a static field for later dialogs.
    if (_prefab == null)
      _prefab = Resources.Load(_defaultPrefabPath) as GameObject;

    // instantiate popup
    var popupUI = Instantiate(_prefab, Vector3.zero, Quaternion.identity, root.transform);
    popupUI.transform.localScale = Vector3.one;

    var timeDialog = popupUI.GetComponent<ColladaExportDialog>();

    var dragger = popupUI.GetComponent<UIDragObject>();
    dragger.restrictWithinPanel = true;
    dragger.contentRect = popupUI.GetComponent<UIWidget>();
    // The whole widget is kept inside the first UIRoot's panel while it is dragged.
    dragger.panelRegion = UIRoot.list[0].GetComponent<UIPanel>();
    current = timeDialog;

    return timeDialog;
  }

  private void OnDestroy()
  {
    UICamera.filterEventNotifyByTag.Remove("PopUpDialog");
    PanelForOverlay.HideShadow();
    // Saving here means every way of closing, Cancel and Close included, keeps the user's
    // selections.
    colladaExportConfig.SaveToPreference();
  }

  private void Start()
  {
    // Preferences must be loaded before the Update calls so that the buttons show the saved state.
    colladaExportConfig.LoadFromPreference();
    UpdateStudLogoRadioButtons();
    UpdateWindingOrderButtons();
    UpdateCoordinationButtons();
    initEventListener();
  }

  private void initEventListener()
  {
    EventDelegate.Add(includeStudLogoButton.onClick, () =>
    {
      colladaExportConfig.includeStudLogo = true;
      UpdateStudLogoRadioButtons();
    });
    EventDelegate.Add(notIncludeStudLogoButton.onClick, () =>
    {
      colladaExportConfig.includeStudLogo = false;
      UpdateStudLogoRadioButtons();
    });
    EventDelegate.Add(CWButton.onClick, () =>
    {
      colladaExportConfig.CW = true;
      UpdateWindingOrderButtons();
    });
    EventDelegate.Add(CCWButton.onClick, () =>
    {
      colladaExportConfig.CW = false;
      UpdateWindingOrderButtons();
    });
    EventDelegate.Add(RightHandedButton.onClick, () =>
    {
      colladaExportConfig.rightHanded = true;
      UpdateCoordinationButtons();
    });
    EventDelegate.Add(LeftHandedButton.onClick, () =>
    {
      colladaExportConfig.rightHanded = false;
      UpdateCoordinationButtons();
    });

    EventDelegate.Add(exportButton.onClick, OnClickExport);
    EventDelegate.Add(cancelButton.onClick, OnClickCancel);
    EventDelegate.Add(closeButton.onClick, OnClickCancel);
  }

  void UpdateStudLogoRadioButtons()
  {
    includeStudLogoButton.IsChecked = colladaExportConfig.includeStudLogo;
    // Each pair is driven from one boolean, so exactly one of its two buttons is checked.
    notIncludeStudLogoButton.IsChecked = !colladaExportConfig.includeStudLogo;
  }

  void UpdateWindingOrderButtons()
  {
    CWButton.IsChecked = colladaExportConfig.CW;
    CCWButton.IsChecked = !colladaExportConfig.CW;
  }

  void UpdateCoordinationButtons()
  {
    RightHandedButton.IsChecked = colladaExportConfig.rightHanded;
    LeftHandedButton.IsChecked = !colladaExportConfig.rightHanded;
  }

  private void OnClickExport()
  {
    onSubmit?.Invoke(true, colladaExportConfig);
    Destroy(gameObject);
  }

  private void OnClickCancel()
  {
    onSubmit?.Invoke(false, colladaExportConfig);
    Destroy(gameObject);
  }
}

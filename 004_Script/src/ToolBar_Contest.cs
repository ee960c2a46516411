/*
 * Shows a BDP submit button when the injected BDPConfig allows it, making room by shifting listed
 * widgets and optionally showing a dismissable bubble. A click measures the share of design parts
 * missing from the BDP palette. With none, it opens the submission URL; otherwise a yes/no dialog
 * either opens the URL or offers to switch the step-list filter and default palette so invalid
 * parts can be found. Init must run before Awake, since Awake reads the config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.BDP;
using Script.Services;
using Script.UI_Script.RightPanel.StepList;
using UnityEngine;
using Zenject;

public class ToolBar_Contest : MonoBehaviour
{
    BDPConfig _bdpConfig;
    ILoadedFileService _loadedFileService;
    PaletteDataBase _paletteDatabase;
    Preferences _preferences;
    StepListFilterConfig _stepListFilterConfig;

    [SerializeField] ContestBubble contentsBubble;
    [SerializeField] GameObject contentsContainer;
    [SerializeField] List<UIWidget> widgetListToAdjustLayout;
    /// <summary>
    /// Pixels taken off both anchor offsets of each listed widget.
    /// </summary>
    [SerializeField] int widthToAdjust;

    [Inject]
    public void Init(BDPConfig bdpConfig, Preferences preferences, 
        StepListFilterConfig stepListFilterConfig, ILoadedFileService loadedFileService, 
        PaletteDataBase paletteDatabase)
    {
        _bdpConfig = bdpConfig;
        _preferences = preferences;
        _stepListFilterConfig = stepListFilterConfig;
        _loadedFileService = loadedFileService;
        _paletteDatabase = paletteDatabase;
    }

    void Awake()
    {
        if (!_bdpConfig.EnableSubmitButton)
            return;

        AdjustLayout();
        contentsContainer.SetActive(true);

        // The bubble stays hidden when the config disables it or when its BubbleID was marked
        // don't-show-again.
        if (!_bdpConfig.EnableSubmitBubble || ContestBubble.IsDontShowAgain(_bdpConfig.BubbleID))
            return;
        contentsBubble.SetBubbleID(_bdpConfig.BubbleID);
        contentsBubble.SetText(_bdpConfig.BubbleText);
        contentsBubble.gameObject.SetActive(true);
        contentsBubble.OnClickClose += () => {
            contentsBubble.gameObject.SetActive(false);
        };
    }

    void AdjustLayout()
    {
        foreach (var widget in widgetListToAdjustLayout)
        {
            // Lowering both absolute offsets by the same amount shifts both edges equally, e.g.
            // offsets 10 and 110 with widthToAdjust 40 become -30 and 70. This runs once per
            // Awake; a second call would shift the widgets again.
            widget.leftAnchor.absolute -= widthToAdjust;
            widget.rightAnchor.absolute -= widthToAdjust;
        }
    }
    
    void OnClick()
    {
        var percentage = CalculatePercentageOfInvalidParts();
        if (percentage > 0)
        {
            YesNoWindow.Instantiate(
                    $"The design includes {percentage}% of invalid BDP parts. \r\nDo you still want to submit?",
                    "Submit to BDP",
                    "Submit",
                    "Check invalid parts",
                    confirmButtonType: YesNoWindow.ButtonType.Positive)
                .OnSubmit += isYes =>
            {
                if (isYes)
                    OpenSubmissionPage();
                else
                    OpenCheckingInvalidPartsPopUp();
            };
        }
        else
        {
            OpenSubmissionPage();
        }
    }

    int CalculatePercentageOfInvalidParts()
    {
        var percentage = 0;
        // Counting starts from the first submodel's recursive list; entries whose model is itself
        // a user-level submodel are removed before counting.
        var ldrawParts = _loadedFileService.LoadedFile.SubModels[0].RecursiveSubLDrawPartsInUserLevelSubModelList;
        ldrawParts.RemoveAll(part => part.Model.IsUserLevelSubModel);

        var totalCount = ldrawParts.Count;
        // An empty design returns 0, which also avoids a division by zero below.
        if (totalCount == 0)
            return percentage;

        var invalidPartsCount = 0;
        var bdpPalette = _paletteDatabase.GetPalette(_bdpConfig.BDPPaletteName, true);
        foreach (var ldrawPart in ldrawParts)
        {
            if (!bdpPalette.Contains(ldrawPart))
                invalidPartsCount++;
        }

        // Rounding up means any invalid part gives at least 1%, so the warning appears. For
        // example, 1 of 200 is 0.5, shown as 1, and 3 of 7 is 42.86, shown as 43.
        percentage = Mathf.CeilToInt(100f * invalidPartsCount / totalCount);
        return percentage;
    }
    
    void OpenSubmissionPage()
    {
        Application.OpenURL(_bdpConfig.SubmissionURL);
    }

    void OpenCheckingInvalidPartsPopUp()
    {
        OkayWindow.Instantiate(
            $"Step list's unavailable parts filter will be enabled and the building palette will switch to {_bdpConfig.BDPPaletteName} Palette.",
            "Checking invalid parts", 
            buttonText: "Enable step list filter").OnSubmit += isOkay =>
        {
            // Dismissing without confirming leaves the preferences and the filter unchanged.
            if (!isOkay)
                return;
            // All filter settings are written before NotifyChanged, so listeners see the complete
            // new configuration in one update.
            _preferences.BelleMexConfig.DefaultPalette = _bdpConfig.BDPPaletteName;
            _stepListFilterConfig.IsOn = true;
            _stepListFilterConfig.AvailablePartsInBL = false;
            _stepListFilterConfig.WithinTheSelectedBuildingPalette = true;
            _stepListFilterConfig.NotifyChanged();
        };
    }
}

/*
 * Shows the cheapest color for the currently selected bricks and applies it on request, using an
 * injected service and color library. A selection change only sets a dirty flag. Update recomputes
 * the map on the next frame, so several changes in one frame cost one lookup. The apply handler
 * recomputes first while the flag is set, so it applies a map for the current selection. Each
 * recompute refreshes the tile, label, collider and icon.
 */
using System.Collections.Generic;
using System.Linq;
using Script.Services;
using UnityEngine;
using Zenject;

public class ColorFinder_CheapestColor : MonoBehaviour {
    public event System.Action onClickApply;

    private const int   k_LDrawColorCodeForMultipleColor = 0;
    private const int   k_LDrawColorCodeForNotAvailable  = 0;
    private       
    const string k_MultipleColorString       = "Multiple Colors";
    const string k_ColorNotAvailableString   = "Color not available";

    [SerializeField]
    ColorTile _colorTile;
    
    [SerializeField]
    UnityEngine.BoxCollider _clickableAreaCollider;

    [SerializeField]
    SBButton _applyButton;

    [SerializeField]
    GameObject _colorNotAvailableIcon;

    Script.Services.ICheapestColorBrickService _cheapestColorBrickService;
    ColorLibrary      _colorLibrary;

    /// <summary>
    /// Brick-to-LDraw-code map from the last recompute; null or empty means no suggestion.
    /// </summary>
    Dictionary<LDrawPart, int> _cachedCheapestColorInfo;

    bool IsNeedToUpdateColorTile { get; set; }

    void Start() {
        SubscribeEvent();
        UpdateCheapestColorInfo();
    }

    void SubscribeEvent() {
        EventDelegate.Add(SelectionManager.Instance.onChanged, HandleSelectedBrickChanged);
        EventDelegate.Add(_applyButton.onClick, HandleOnClickApplyButton);
    }

    void UnsubscribeEvent() {
        EventDelegate.Remove(SelectionManager.Instance.onChanged, HandleSelectedBrickChanged);
    }

    void Update() {
        if (IsNeedToUpdateColorTile) {
            UpdateCheapestColorInfo();
        }
    }

    void OnDestroy() {
        UnsubscribeEvent();
    }
    
    void HandleSelectedBrickChanged() {
        IsNeedToUpdateColorTile = true;
    }

    void HandleOnClickApplyButton() {
        if (IsNeedToUpdateColorTile) {
            UpdateCheapestColorInfo();
        }

        _cheapestColorBrickService.ChangeBricksToCheapestColor(_cachedCheapestColorInfo);

        onClickApply?.Invoke();
    }

    void UpdateCheapestColorInfo() {
        // Cleared before the lookup, so later frames skip recomputing until the selection changes
        // again.
        IsNeedToUpdateColorTile = false;
        _cachedCheapestColorInfo = _cheapestColorBrickService.GetCheapestColorForBricks(SelectionManager.Instance.SelectingList);
        UpdateUIComponents();
    }

    /// <summary>
    /// With no entries the tile shows the not-available text, disables its click area and shows the
    /// icon. Otherwise the distinct values pick the label: codes {4,4,4} name color 4, while
    /// {4,4,15} show the multiple-colors text.
    /// </summary>
    void UpdateUIComponents() {
        if (_cachedCheapestColorInfo == null || _cachedCheapestColorInfo.Count == 0) {
            _colorTile.LDrawColorCode = k_LDrawColorCodeForNotAvailable;
            
            _colorTile.SetColorLabelText(k_ColorNotAvailableString);
            _clickableAreaCollider.enabled = false;
            _colorNotAvailableIcon.SetActive(true);
        }
        else {
            _clickableAreaCollider.enabled = true;            
            _colorNotAvailableIcon.SetActive(false);
            
            _applyButton.SetState(SBButtonColor.State.Normal);

            var colorLDrawCodes = _cachedCheapestColorInfo.Values.Distinct();
            if (colorLDrawCodes.Count() == 1) {
                var ldrawColorCode = colorLDrawCodes.First();
                _colorTile.LDrawColorCode = ldrawColorCode;
                _colorTile.SetColorLabelText(_colorLibrary.GetStudioColorForLDrawCode(ldrawColorCode).ColorName);
            }
            else {
                _colorTile.LDrawColorCode = k_LDrawColorCodeForMultipleColor;
                _colorTile.SetColorLabelText(k_MultipleColorString);
            }   
        }
    }
    
    /// <summary>
    /// Zenject calls this with the service and library; Start, Update and apply all call the
    /// service, so injection has to come before the first frame.
    /// </summary>
    [Inject]
    public void Init(ICheapestColorBrickService cheapestColorBrickService, 
                     ColorLibrary                    colorLibrary) {
        _cheapestColorBrickService = cheapestColorBrickService;
        _colorLibrary                                 = colorLibrary;
    }
}

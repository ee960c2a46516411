/*
 * Keeps the side panel's name, size, opacity, lock and overlay controls in step with one reference
 * image, and turns edits made in them into undoable changes. ChangeInfo takes the first selected
 * item. SetReferenceImage then subscribes the Update methods to that image's change events, so
 * edits made elsewhere also reach the fields. The input handlers parse the typed text, convert it
 * with the preferred size unit, and pass it to the transform, hiding or reference image services.
 * Text that does not parse just restores the field from the image.
 */
using Script.Preference;
using Script.Services;
using System.Linq;
using Script.UndoRedo;
using UnityEngine;
using Zenject;

/// <summary>
/// 参照画像が選択された際に、右側に表示される情報、ボタンのコントロールを担当するスクリプト
/// </summary>
public class BrickInfo_ReferenceImageView : MonoBehaviour
{
    [SerializeField] private UILabel _nameLabel;
    [SerializeField] private UIInput _inputSizeX;
    [SerializeField] private UIInput _inputSizeY;
    [SerializeField] private UIInput _inputOpacity;
    [SerializeField] private BrickInfo_ReferenceImage_SizeUnit _sizeUnitPopup;
    [SerializeField] private SBButton _linkScaleCheckbox;
    [SerializeField] private SBButtonColor _linkScaleButton2;
    [SerializeField] private UIButton _lockButton;
    [SerializeField] private SBButton _overlayToggle;
    /// <summary>
    /// Label on the lock button's own GameObject, fetched in Awake; UpdateLockButton writes the
    /// lock state text into it.
    /// </summary>
    private UILabel _lockLabel;

    private ReferenceImage _referenceImage;

    private IReferenceImagePreferences _referenceImagePreferences;
    private ISelectableTransformService _selectableTransformService;
    private ISelectableHidingService _selectableHidingService;
    private IReferenceImageService _referenceImageService;
    private LockReferenceImageDialog.Factory _lockReferenceImageDialogFactory;

    public const string LockButtonTextUnlocked = "Lock to pin";
    public const string LockButtonTextLocked = "Unlock to move";

    private void InitEventHandler()
    {
        // Submit and deselect run the same handler, so a value is applied either on Enter or when
        // focus leaves the field.
        EventDelegate.Add(_inputSizeX.onSubmit, OnSizeXInputChanged);
        EventDelegate.Add(_inputSizeX.onDeselected, OnSizeXInputChanged);
        EventDelegate.Add(_inputSizeY.onSubmit, OnSizeYInputChanged);
        EventDelegate.Add(_inputSizeY.onDeselected, OnSizeYInputChanged);
        EventDelegate.Add(_inputOpacity.onSubmit, OnOpacityInputChanged);
        EventDelegate.Add(_inputOpacity.onDeselected, OnOpacityInputChanged);
        EventDelegate.Add(_linkScaleCheckbox.onClick, OnClickLinkScaleCheckbox);
        EventDelegate.Add(_lockButton.onClick, OnClickLockButton);
        EventDelegate.Add(_overlayToggle.onClick, OnClickOverlayButton);
        _sizeUnitPopup.SelectionChanged += OnUnitInputChanged;
    }

    private void Awake()
    {
        _lockLabel = _lockButton.GetComponent<UILabel>();
    }

    private void Start()
    {
        InitEventHandler();
    }

    public void ChangeInfo()
    {
        // Precondition: the selection is non-empty and its first entry is a ReferenceImage, or the
        // index or the cast throws. Returning early on the same image avoids resubscribing and
        // resetting the fields.
        ReferenceImage selected = (ReferenceImage)SelectionManager.Instance.SelectingListSelectables[0];

        if (selected == _referenceImage)
            return;

        SetReferenceImage(selected);
    }

    private void SetReferenceImage(ReferenceImage selected)
    {
        // Unhooks the previous image before switching, so it stops pushing changes into this view
        // and no handler is registered twice.
        if (_referenceImage != null)
        {
            _referenceImage.TransformUpdated -= UpdateTransformInputs;
            _referenceImage.OpacityUpdated -= UpdateOpacityInput;
            _referenceImage.LockedStateUpdated -= UpdateLockButton;
            _referenceImage.OverlayStateUpdated -= UpdateOverlayButton;
            _referenceImage.CustomNameUpdated -= UpdateNameText;
        }

        _referenceImage = selected;

        if (_referenceImage != null)
        {
            _referenceImage.TransformUpdated += UpdateTransformInputs;
            _referenceImage.OpacityUpdated += UpdateOpacityInput;
            _referenceImage.LockedStateUpdated += UpdateLockButton;
            _referenceImage.OverlayStateUpdated += UpdateOverlayButton;
            _referenceImage.CustomNameUpdated += UpdateNameText;
        }

        // Fills every control from the new image now rather than waiting for one of its change
        // events.
        UpdateTransformInputs();
        UpdateOpacityInput();
        UpdateLinkScaleCheckbox();
        UpdateLockButton();
        UpdateOverlayButton();
        UpdateNameText();
        // The popup shows the stored preference, not a per-image value, so every reference image
        // is shown in the same unit.
        _sizeUnitPopup.SetInitialText(_referenceImagePreferences.SizeUnit.Value.UnitString());
    }

    private void OnUnitInputChanged(ReferenceImageSizeUnit unit)
    {
        // Stores the unit first, because UpdateTransformInputs reads it from the preferences when
        // it reconverts the size fields.
        _referenceImagePreferences.SizeUnit.Value = unit;
        UpdateTransformInputs();
    }

    private void OnClickLinkScaleCheckbox()
    {
        // Checked means FreeScaling is off. When switching to linked, Y snaps to the current X as
        // one undoable transform, e.g. scale (2, 3) becomes (2, 2).
        _referenceImage.FreeScaling = !_referenceImage.FreeScaling;
        UpdateLinkScaleCheckbox();

        if (!_referenceImage.FreeScaling)
        {
            var scale = _referenceImage.Scale;
            scale.y = scale.x;
            SetScale(scale);
        }
    }

    private void OnClickLockButton()
    {
        var selectables = Enumerable.Repeat(_referenceImage, 1);

        // The services and the dialog take a sequence, so the image is wrapped as a single
        // element. Locking while the explanation preference is on opens the dialog instead of
        // locking. Unlocking, or locking with the preference off, toggles at once as a new undo
        // step.
        if (!_referenceImage.IsLocked && _referenceImagePreferences.ShowLockExplanation.Value)
        {
            _lockReferenceImageDialogFactory.Create(selectables);
        }
        else
        {
            _selectableHidingService.SetSelectablesLocked(selectables, !_referenceImage.IsLocked, UndoType.NewAction);
        }
    }

    private void OnClickOverlayButton()
    {
        var selectables = Enumerable.Repeat(_referenceImage, 1);
        _referenceImageService.SetReferenceImageOverlay(selectables, !_referenceImage.IsOverlay, UndoType.NewAction);
    }

    private void OnSizeXInputChanged()
    {
        // Turns a typed size into a scale: typed value × unit multiplier ÷ local size. With
        // LocalSize.x 200 and multiplier 10, typing 5 gives 5 × 10 ÷ 200 = 0.25.
        // UpdateTransformInputs reverses this: 200 × 0.25 ÷ 10 = 5. When linked, Y copies the new
        // X. Z is always 1.
        float unitMultiplier = _referenceImagePreferences.SizeUnit.Value.UnitMultiplier();
        float localSizeX = _referenceImage.LocalSize.x;
        bool success = float.TryParse(_inputSizeX.value, out float x);

        if (success)
        {
            var scale = new Vector3(x * unitMultiplier / localSizeX, _referenceImage.Scale.y, 1.0f);
            if (!_referenceImage.FreeScaling)
                scale.y = scale.x;

            SetScale(scale);
        }
        else
        {
            UpdateTransformInputs();
        }
    }

    private void OnSizeYInputChanged()
    {
        float unitMultiplier = _referenceImagePreferences.SizeUnit.Value.UnitMultiplier();
        float localSizeY = _referenceImage.LocalSize.y;
        bool success = float.TryParse(_inputSizeY.value, out float y);

        if (success)
        {
            var scale = new Vector3(_referenceImage.Scale.x, y * unitMultiplier / localSizeY, 1.0f);
            if (!_referenceImage.FreeScaling)
                scale.x = scale.y;

            SetScale(scale);
        }
        else
        {
            UpdateTransformInputs();
        }
    }

    private void OnOpacityInputChanged()
    {
        bool success = float.TryParse(_inputOpacity.value, out float opacity);

        if (success)
        {
            // The field holds a percentage: 50 becomes 0.5, while 150 or -20 are clamped to 1 and
            // 0 before being applied as one undoable change.
            opacity *= 0.01f;
            opacity = Mathf.Clamp01(opacity);

            _referenceImageService.SetReferenceImageOpacity(Enumerable.Repeat(_referenceImage, 1), opacity, UndoType.NewAction);
        }
        else
        {
            UpdateOpacityInput();
        }
    }

    private void SetScale(Vector3 scale)
    {
        // The Scale assignment must fall between Begin and End, so the change is recorded as a new
        // undo action.
        _selectableTransformService.BeginTransformingSelectable(_referenceImage);
        _referenceImage.Scale = scale;
        _selectableTransformService.EndTransformingSelectables(UndoType.NewAction);
    }

    private void UpdateTransformInputs()
    {
        float unitMultiplier = _referenceImagePreferences.SizeUnit.Value.UnitMultiplier();
        // Per axis, local size times scale divided by the unit multiplier. ToString and the
        // handlers' float.TryParse both use the current culture.
        var size = Vector3.Scale(_referenceImage.LocalSize, _referenceImage.Scale) / unitMultiplier;

        _inputSizeX.value = size.x.ToString();
        _inputSizeY.value = size.y.ToString();
    }

    private void UpdateOpacityInput()
    {
        // Opacity is held as 0 to 1 and shown as a percentage, e.g. 0.5 shows as 50.
        _inputOpacity.value = (_referenceImage.Opacity * 100f).ToString();
    }

    private void UpdateLinkScaleCheckbox()
    {
        _linkScaleCheckbox.IsChecked = !_referenceImage.FreeScaling;
        _linkScaleButton2.IsChecked = !_referenceImage.FreeScaling;
    }

    private void UpdateLockButton()
    {
        _lockLabel.text = _referenceImage.IsLocked ? LockButtonTextLocked : LockButtonTextUnlocked;
    }

    private void UpdateOverlayButton()
    {
        _overlayToggle.IsChecked = _referenceImage.IsOverlay;
    }

    private void UpdateNameText()
    {
        // Falls back to DefaultName when the custom name is null or empty, and shows an empty
        // label if both are null.
        string nameText = _referenceImage?.CustomName;

        if (string.IsNullOrEmpty(nameText))
            nameText = _referenceImage?.DefaultName;

        _nameLabel.text = nameText ?? string.Empty;
    }

    /// <summary>
    /// Zenject method injection supplies the services and the lock dialog factory. The fields stay
    /// null until this runs.
    /// </summary>
    [Inject]
    public void Init(IReferenceImagePreferences referenceImagePreferences,
        ISelectableTransformService selectableTransformService,
        ISelectableHidingService selectableHidingService,
        IReferenceImageService referenceImageService,
        LockReferenceImageDialog.Factory lockReferenceImageDialogFactory)
    {
        _referenceImagePreferences = referenceImagePreferences;
        _selectableTransformService = selectableTransformService;
        _selectableHidingService = selectableHidingService;
        _referenceImageService = referenceImageService;
        _lockReferenceImageDialogFactory = lockReferenceImageDialogFactory;
    }

}

/*
 * Drives the property panel for the image item selected in the page view: it fills the size,
 * rotation, flip and opacity controls from the item's data and sends user edits through
 * _belleMexWrapper.Ins_PageDesign_ChangeImageItem. Text inputs write into the item data live while
 * typing, remember the value when focused, and on losing focus put that value back before sending
 * the final value as one change. The panel subscribes to the selected item's onStyleChanged so the
 * controls refresh after each change. The selection handler moves that subscription between items,
 * and CleanUp removes it along with the page view subscription.
 */
using System.IO;

using UnityEngine;

public class Ins_PageDesign_Properties_Image : Base_PageDesign_Property
{
    /// <summary>
    /// Item whose values the controls show and edit; it is null until an image item is selected and
    /// is assigned only in HandleOnChangedSelectingComponent.
    /// </summary>
    Ins_ImageItemData _currentItemData = null;

    public SBButton m_Button_Flip_H;
    public SBButton m_Button_Flip_V;

    public SBButton m_Button_ReplaceImage;
    public SBButton m_Button_ResetImage;

    public UIInput m_Input_Opacity;
    public UIInput m_Input_Rotation;
    public UIInput m_Input_Width;
    public UIInput m_Input_Height;

    public UISlider m_Slider_Opacity;

    /// <summary>
    /// Fills the controls from whatever image is already selected, since the selection event only
    /// reports later changes.
    /// </summary>
    public override void Start()
    {
        HandleOnChangedSelectingComponent();

        base.Start();
    }

    /// <summary>
    /// Value captured when the rotation or opacity input gains focus; both inputs share this field.
    /// </summary>
    float prevFloatValue = 0;
    /// <summary>
    /// Rect captured when the width or height input gains focus; both inputs share this field.
    /// </summary>
    Rect prevRectValue = new Rect();

    protected override void InitEventHandlers()
    {
        Ins_PageDesign_PageView.onChangedSelectingComponent += HandleOnChangedSelectingComponent;

        // Live width edit: the typed integer goes through ConvertUnitsFromPixelToMili into the
        // rect's width. Text that int.Parse rejects, such as "12.5" or an empty box, is swallowed
        // and leaves the rect unchanged.
        EventDelegate.Add(m_Input_Width.onChange, () =>
        {
            try
            {
                _currentItemData.ContentRect = new Rect(
                    _currentItemData.ContentRect.x,
                    _currentItemData.ContentRect.y,
                    Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(int.Parse(m_Input_Width.value)),
                    _currentItemData.ContentRect.height
                );
            }
            catch
            {

            }
        });

        EventDelegate.Add(m_Input_Width.onSelected, () =>
        {
            prevRectValue = _currentItemData.ContentRect;
        });

        // On losing focus, the edited rect is kept aside and the focus-time rect is restored. The
        // wrapper then receives the item in its pre-edit state together with the final rect as a
        // single change, rather than one change per keystroke.
        EventDelegate.Add(m_Input_Width.onDeselected, () =>
        {
            var rectValue = _currentItemData.ContentRect;

            _currentItemData.ContentRect = prevRectValue;

            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData,
                rectValue,
                _currentItemData.Rotation,
                _currentItemData.IsFliped_H,
                _currentItemData.IsFliped_V,
                _currentItemData.Opacity,
                _currentItemData.CachedImageData
            );
        });


        EventDelegate.Add(m_Input_Height.onChange, () =>
        {
            try
            {
                _currentItemData.ContentRect = new Rect(
                    _currentItemData.ContentRect.x,
                    _currentItemData.ContentRect.y,
                    _currentItemData.ContentRect.width,
                    Ins_StyleHelper.LengthUnit.ConvertUnitsFromPixelToMili(int.Parse(m_Input_Height.value))
                );
            }
            catch
            {

            }
        });

        EventDelegate.Add(m_Input_Height.onSelected, () =>
        {
            prevRectValue = _currentItemData.ContentRect;
        });

        // Same restore-then-send sequence as the width input, using the shared prevRectValue.
        EventDelegate.Add(m_Input_Height.onDeselected, () =>
        {
            var rectValue = _currentItemData.ContentRect;

            _currentItemData.ContentRect = prevRectValue;

            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData,
                rectValue,
                _currentItemData.Rotation,
                _currentItemData.IsFliped_H,
                _currentItemData.IsFliped_V,
                _currentItemData.Opacity,
                _currentItemData.CachedImageData
            );
        });

        EventDelegate.Add(m_Input_Rotation.onChange, () =>
        {
            try
            {
                // Rotation is parsed as a float, so "12.5" is accepted here, unlike the integer
                // width and height.
                _currentItemData.Rotation = float.Parse(m_Input_Rotation.value);
            }
            catch
            {

            }
        });

        EventDelegate.Add(m_Input_Rotation.onSelected, () =>
        {
            prevFloatValue = _currentItemData.Rotation;
        });

        EventDelegate.Add(m_Input_Rotation.onDeselected, () =>
        {
            var rotation = _currentItemData.Rotation;
            _currentItemData.Rotation = prevFloatValue;

            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData,
                _currentItemData.ContentRect,
                rotation,
                _currentItemData.IsFliped_H,
                _currentItemData.IsFliped_V,
                _currentItemData.Opacity,
                _currentItemData.CachedImageData
            );
        });

        // Sends the negated horizontal flag and leaves the item data untouched; the checked state
        // is refreshed later by InitComponents.
        EventDelegate.Add(m_Button_Flip_H.onClick, () =>
        {
            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData,
                _currentItemData.ContentRect,
                _currentItemData.Rotation,
                !_currentItemData.IsFliped_H,
                _currentItemData.IsFliped_V,
                _currentItemData.Opacity,
                _currentItemData.CachedImageData
            );
        });

        EventDelegate.Add(m_Button_Flip_V.onClick, () =>
        {
            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData,
                _currentItemData.ContentRect,
                _currentItemData.Rotation,
                _currentItemData.IsFliped_H,
                !_currentItemData.IsFliped_V,
                _currentItemData.Opacity,
                _currentItemData.CachedImageData
            );
        });

        EventDelegate.Add(m_Slider_Opacity.onChange, () =>
        {
            if (_currentItemData == null)
                return;

            // Nothing is sent when the slider reports a value equal to the item's opacity, for
            // example a value that came from the item itself.
            if (_currentItemData.Opacity != m_Slider_Opacity.value)
            {
                _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData,
                    _currentItemData.ContentRect,
                    _currentItemData.Rotation,
                    _currentItemData.IsFliped_H,
                    _currentItemData.IsFliped_V,
                    m_Slider_Opacity.value,
                    _currentItemData.CachedImageData
                );
            }
        });

        EventDelegate.Add(m_Input_Opacity.onChange, () =>
        {
            // Only text typed while the input has focus is applied. Changes made while it is
            // unfocused, such as the "%" text set by InitComponents, are ignored.
            if (!m_Input_Opacity.isSelected)
                return;

            try
            {
                // The text is a percentage, so typing "50" stores 0.5. Text still carrying the "%"
                // suffix fails float.Parse, and the opacity stays as it was.
                _currentItemData.Opacity = float.Parse(m_Input_Opacity.value) / 100f;
            }
            catch
            {

            }
        });

        EventDelegate.Add(m_Input_Opacity.onSelected, () =>
        {
            prevFloatValue = _currentItemData.Opacity;
        });

        EventDelegate.Add(m_Input_Opacity.onDeselected, () =>
        {
            var opacity = _currentItemData.Opacity;
            _currentItemData.Opacity = prevFloatValue;

            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData,
                _currentItemData.ContentRect,
                _currentItemData.Rotation,
                _currentItemData.IsFliped_H,
                _currentItemData.IsFliped_V,
                opacity,
                _currentItemData.CachedImageData
            );
        });

        EventDelegate.Add(m_Button_ReplaceImage.onClick, () =>
        {
            // The callback receives the chosen path; a path that does not exist is ignored.
            // Otherwise the file's bytes replace the image, and every other property keeps its
            // current value.
            FileBrowserHelper.Current.ImportImage((filePath) =>
            {
                if (!File.Exists(filePath))
                    return;

                var data = File.ReadAllBytes(filePath);

                _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData,
                    _currentItemData.ContentRect,
                    _currentItemData.Rotation,
                    _currentItemData.IsFliped_H,
                    _currentItemData.IsFliped_V,
                    _currentItemData.Opacity,
                    data
                );
            });
        });

        EventDelegate.Add(m_Button_ResetImage.onClick, () =>
        {
            // Resets the rect to zero, rotation to 0, both flips off and opacity to 1, while
            // keeping the current image bytes.
            _belleMexWrapper.Ins_PageDesign_ChangeImageItem(_currentItemData,
                Rect.zero,
                0.0f,
                false,
                false,
                1.0f,
                _currentItemData.CachedImageData
            );
        });
    }

    /// <summary>
    /// Copies the item's values into the controls, skipping any input that has focus so the text
    /// being typed is not overwritten. Width and height are shown through
    /// ConvertUnitsFromMiliToPixel, the inverse of the conversion used on input.
    /// </summary>
    protected override void InitComponents()
    {
        if (_currentItemData == null)
            return;

        if (!m_Input_Width.isSelected)
            m_Input_Width.Set(Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(_currentItemData.ContentRect.width).ToString());
        if (!m_Input_Height.isSelected)
            m_Input_Height.Set(Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(_currentItemData.ContentRect.height).ToString());
        if (!m_Input_Rotation.isSelected)
            m_Input_Rotation.Set(_currentItemData.Rotation.ToString());

        m_Button_Flip_H.IsChecked = _currentItemData.IsFliped_H;
        m_Button_Flip_V.IsChecked = _currentItemData.IsFliped_V;
        // Opacity 0.456 becomes RoundToInt(45.6) = 46, shown as "46%".
        if (!m_Input_Opacity.isSelected)
            m_Input_Opacity.Set(Mathf.RoundToInt(_currentItemData.Opacity * 100f).ToString() + "%");
        m_Slider_Opacity.Set(_currentItemData.Opacity);
    }

    /// <summary>
    /// Removes both subscriptions so neither the page view nor the last item keeps calling into
    /// this panel.
    /// </summary>
    protected override void CleanUp()
    {
        Ins_PageDesign_PageView.onChangedSelectingComponent -= HandleOnChangedSelectingComponent;

        if (_currentItemData != null)
            _currentItemData.onStyleChanged -= InitComponents;
    }

    /// <summary>
    /// Responds only when the selection is an image. Reselecting the current item returns early,
    /// which prevents adding InitComponents to onStyleChanged twice. When the selection's meta is
    /// null, the old item is unsubscribed but stays in _currentItemData.
    /// </summary>
    void HandleOnChangedSelectingComponent()
    {
        if (Ins_PageDesign_PageView.Current == null || Ins_PageDesign_PageView.Current.SelectingComponentType != Ins_PageDesign_PageView.SelectingComponentT.Image)
            return;

        if (Ins_PageDesign_PageView.Current.SelectingImageItemMeta != null && _currentItemData == Ins_PageDesign_PageView.Current.SelectingImageItemMeta.ItemData)
            return;

        if (_currentItemData != null)
            _currentItemData.onStyleChanged -= InitComponents;

        if (Ins_PageDesign_PageView.Current.SelectingImageItemMeta == null)
            return;

        _currentItemData = Ins_PageDesign_PageView.Current.SelectingImageItemMeta.ItemData;

        if (_currentItemData != null)
            _currentItemData.onStyleChanged += InitComponents;

        InitComponents();
    }
}

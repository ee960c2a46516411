/*
 * Carries the state of one reference image row in the step list. It subscribes to the image's
 * selection, lock, hide, overlay and name events only while a row is linked, and any of those
 * events sets IsNeedUpdateState. UpdateState hands that refresh to the row and clears the flag
 * once the row has redrawn.
 */
using Script.Preference;

public class StepList_ReferenceImageItemMeta : StepList_ItemMeta
{
    #region Fields

    private StepList_ReferenceImageItem _referenceImageItem;

    #endregion

    public StepList_ReferenceImageItem StepItem
    {
        get => _referenceImageItem;
        // Swapping rows moves the event subscriptions, so the image is watched only while a row
        // displays it.
        set
        {
            if (_referenceImageItem == value)
                return;

            if (_referenceImageItem != null)
            {
                UnsubscribeFromEvents();
            }

            _referenceImageItem = value;
            if (_referenceImageItem != null)
            {
                SubscribeToEvents();
            }
        }
    }

    public ReferenceImage ReferenceImage { get; }

    #region Constructors and Destructors

    public StepList_ReferenceImageItemMeta(ReferenceImage refImg)
        : base(MetaTypeT.EmptyStep)
    {
        MetaType = MetaTypeT.ReferenceImageItem;
        this.ReferenceImage = refImg;
        this.Title = refImg.ImageName;
    }

    #endregion

    #region Methods

    /// <summary>
    /// With no row linked, the flag is cleared at once; with a row, it stays set until UpdateAll
    /// succeeds.
    /// </summary>
    public override void UpdateState()
    {
        // stepItem will not be null after initialization
        // or "stepItem.updateAll()" may not return success
        if (StepItem == null || StepItem.UpdateAll())
        {
            IsNeedUpdateState = false;
        }
    }

    public override void ApplyChanges()
    {
        // There is nothing to apply for a reference image, so the flag is simply cleared.
        IsNeedApplyChanges = false;
    }
    
    private void SubscribeToEvents()
    {
        ReferenceImage.SelectionStateChanged += NeedsToUpdateState;
        ReferenceImage.LockedStateUpdated += NeedsToUpdateState;
        ReferenceImage.HiddenStateUpdated += NeedsToUpdateState;
        ReferenceImage.OverlayStateUpdated += NeedsToUpdateState;
        ReferenceImage.CustomNameUpdated += NeedsToUpdateState;
    }
    
    private void UnsubscribeFromEvents()
    {
        ReferenceImage.SelectionStateChanged -= NeedsToUpdateState;
        ReferenceImage.LockedStateUpdated -= NeedsToUpdateState;
        ReferenceImage.HiddenStateUpdated -= NeedsToUpdateState;
        ReferenceImage.OverlayStateUpdated -= NeedsToUpdateState;
        ReferenceImage.CustomNameUpdated -= NeedsToUpdateState;
    }
    
    private void NeedsToUpdateState()
    {
        IsNeedUpdateState = true;
    }

    #endregion
}

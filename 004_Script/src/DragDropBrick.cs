using UnityEngine;

/// <summary>
/// A palette tile whose part can be dragged into the model. While dragging, the new brick is added
/// (without undo) and follows the pointer as the selection's dragging brick; placing it records
/// the addition, cancelling removes it. RepeatRotationMatrix keeps the orientation last given to
/// the dragged brick for the next one from this tile.
/// </summary>
public class DragDropBrick : MonoBehaviour
{
    public static DragDropBrick draggingDragDropBrick;

    public BucketItem BucketItem { get; set; }
    public Matrix4x4? RepeatRotationMatrix { get; set; }
    LDrawPart mDraggingPart;

    void OnDragStart()
    {
        if (BucketItem == null || draggingDragDropBrick != null) return;
        SelectionManager selection = SelectionManager.Instance;
        Matrix4x4 transformMatrix = RepeatRotationMatrix ?? Matrix4x4.identity;
        Vector3 position = selection.PointingPosInWorld;
        transformMatrix.SetColumn(3, new Vector4(position.x, position.y, position.z, 1f));
        // A tile that follows the current colour adds its part in the building palette's colour.
        int colorCode = BucketItem.IsUsingCurrentColor ? BelleMex.Instance.BuildingPaletteColor.LDrawColorCode : BucketItem.ColorCode;
        mDraggingPart = new LDrawPart(BucketItem.ModelFileName) { ColorCode = colorCode, TransformMatrix = transformMatrix };
        BelleMexWrapper.Instance.addBrick(mDraggingPart, false);
        selection.clearSelection();
        selection.addToSelection(mDraggingPart, false);
        selection.DraggingBrick = mDraggingPart;
        selection.StartHitPosInWorld = selection.StartBrickPosInWorld = position;
        selection.IsOnDraggingBrick = true;
        draggingDragDropBrick = this;
    }

    /// <summary>
    /// A drop outside every viewport cancels the drag.
    /// </summary>
    void OnDragEnd()
    {
        if (draggingDragDropBrick != this) return;
        if (!ViewportsManager.Instance.IsHoverViewport)
        {
            handleCancel();
            return;
        }
        HandlePlaceBrick(null, false);
        ViewportsManager.Instance.CurrentViewport?.ViewportBrickControl.DragEndBrickAction();
    }

    /// <summary>
    /// Ends the drag with the brick where it is; the target object is not needed to place it.
    /// </summary>
    public void HandlePlaceBrick(GameObject target, bool isForced)
    {
        if (mDraggingPart != null) UndoRedoManager.Instance.addAction(new AddBricksAction(mDraggingPart));
        mDraggingPart = null;
        draggingDragDropBrick = null;
    }

    public void handleCancel()
    {
        SelectionManager.Instance.clearSelection();
        if (mDraggingPart != null) BelleMexWrapper.Instance.removeBrick(mDraggingPart, false);
        mDraggingPart = null;
        draggingDragDropBrick = null;
    }
}

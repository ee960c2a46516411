using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rotating counterpart of CollisionPreventerTranslation: while the selection is turned by
/// dragging, a collision turns it back step by step to the last angle that was free of collisions.
/// </summary>
public class CollisionPreventerRotation : MonoBehaviour
{
    /// <summary>
    /// Raised with the angle the bricks must be turned back to, and how far that is from the angle
    /// last dragged to.
    /// </summary>
    public delegate void RecoverDelegate(float angle, float recoverOffsetToAdd);
    public event RecoverDelegate onRecover;

    private readonly List<DrawableElement> deList = new List<DrawableElement>();
    private bool isColliding, isRecovering;
    private float angleSafe, angleCurrent;

    /// <summary>
    /// Called when a rotation drag starts, with the angle the drag starts at and the rotation centre.
    /// </summary>
    public void dragStart(float degree, Vector3 rotationCenter)
    {
        isRecovering = false;
        isColliding = false;
        DrawableElement.IsCollisionColorChange = false;

        foreach (var part in SelectionManager.Instance.SelectingList)
        {
            if (!GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue(part, out var de))
                continue;
            de.onTriggerCollision += onTriggerCollision;
            if (de.State == DrawableElement.DrawableElementStateT.Collision)
                isColliding = true;
            deList.Add(de);
        }

        angleCurrent = degree;
        if (!isColliding)
            angleSafe = degree;
    }

    /// <summary>
    /// Called on each drag step; true when the bricks may turn to the angle, false while recovering.
    /// </summary>
    public bool dragProcess(float degree)
    {
        if (isRecovering)
            return false;

        if (isColliding)
        {
            isColliding = IsAnyColliding();
            if (!isColliding)
                angleSafe = angleCurrent;
        }

        var previous = angleCurrent;
        angleCurrent = degree;
        if (!isColliding)
            StartCoroutine(ConfirmSafe(previous));
        return true;
    }

    public void dragEnd()
    {
        foreach (var de in deList)
            de.onTriggerCollision -= onTriggerCollision;
        DrawableElement.IsCollisionColorChange = true;
        StopAllCoroutines();
        deList.Clear();
        isRecovering = false;
    }

    private bool IsAnyColliding()
    {
        foreach (var de in deList)
            if (de.State == DrawableElement.DrawableElementStateT.Collision)
                return true;
        return false;
    }

    private void onTriggerCollision(DrawableElement.DrawableElementStateT state)
    {
        if (isColliding || isRecovering || state != DrawableElement.DrawableElementStateT.Collision)
            return;
        StartCoroutine(Recover());
    }

    private IEnumerator ConfirmSafe(float degree)
    {
        // A collision shows up within two frames of a move.
        yield return null;
        yield return null;
        if (!isRecovering)
            angleSafe = degree;
    }

    /// <summary>
    /// Turns back one degree every two frames until the bricks no longer collide, or the safe angle
    /// is reached.
    /// </summary>
    private IEnumerator Recover()
    {
        isRecovering = true;
        var dragged = angleCurrent;
        var left = Mathf.Repeat(angleSafe - angleCurrent + 180f, 360f) - 180f;
        var step = Mathf.Sign(left);

        while (Mathf.Abs(left) > 0f)
        {
            var move = Mathf.Abs(left) < 1f ? left : step;
            left -= move;
            angleCurrent += move;
            onRecover?.Invoke(angleCurrent, angleCurrent - dragged);
            dragged = angleCurrent;

            yield return null;
            yield return null;
            if (!IsAnyColliding())
                break;
        }

        angleSafe = angleCurrent;
        isRecovering = false;
    }
}

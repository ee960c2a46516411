/*
 * Limits how far a drag can move the selected parts once moving them makes them collide, by
 * driving the handle back through the onRecover callback. The handle calls dragStart, then
 * dragProcess for each move, then dragEnd. In between, collision events from each selected element
 * may start the Recover coroutine. Recover steps back toward the last position confirmed free of
 * collision and records a limit past which further moves in that direction are refused.
 * positionSafe, the limits and the isColliding and isRecovering flags are shared by the drag calls
 * and both coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A contex in caculating next position of slider handle. This class acts like slider_transition in LPE. 
/// </summary>
public class CollisionPreventerTranslation : MonoBehaviour
{
    public delegate void RecoverDelegate(UnityEngine.Vector3 position);
    public event RecoverDelegate onRecover;

    /// <summary>
    /// Holds the elements subscribed during the current drag. dragStart appends without clearing,
    /// so dragEnd must run before the next dragStart.
    /// </summary>
    List<DrawableElement> deList;

    private bool isColliding, isRecovering;
    private Vector3 direction;
    private Vector3 positionSafe;
    private Vector3 positionPrev, positionCurrent;
    /// <summary>
    /// A NaN x component marks a limit, or the drag direction, as not yet set.
    /// </summary>
    private Vector3 positionLimitPlus, positionLimitMinus;

    void Start()
    {

    }
    public CollisionPreventerTranslation()
    {
        this.deList = new List<DrawableElement>();
        this.direction = new Vector3();
        this.positionLimitPlus = new Vector3();
        this.positionLimitMinus = new Vector3();
    }
    /// <summary>
    /// Need to be called in slider handle's OnDragStart() while choosing a slider to affect on. 
    /// </summary>
    public void dragStart(Vector3 position)
    {
        this.isRecovering = false;
        this.isColliding = false;
        this.direction.x = float.NaN;
        this.positionLimitPlus.x = float.NaN;
        this.positionLimitMinus.x = float.NaN;
        DrawableElement.IsCollisionColorChange = false;

        foreach (var t in SelectionManager.Instance.SelectingList)
        {
            var de = GameWorld.Current.LDrawPartToDrawableElementDic[t];
            de.onTriggerCollision += onTriggerCollision;
            // If the parts already collide when the drag starts, positionSafe is not updated, and
            // collision events are ignored until dragProcess sees every element clear.
            if (de.State == DrawableElement.DrawableElementStateT.Collision)
            {
                isColliding = true;
            }
            deList.Add(de);
        }
        this.positionCurrent = position;

        if (isColliding) return;
        this.positionSafe = position;
    }
    /// <summary>
    /// Need to be called in slider handle's OnDrag()
    /// <para>return true if safe to move from last position, false if have to recover.</para>
    /// </summary>
    public bool dragProcess(Vector3 position)
    {
        if (this.isRecovering) return false;

        if (isColliding)
        {
            isColliding = false;
            foreach (var de in deList)
            {
                if (de.State == DrawableElement.DrawableElementStateT.Collision)
                {
                    isColliding = true;
                    break;
                }
            }

            // While the starting collision persists, every move is accepted; once it clears, the
            // current position becomes the first safe position.
            if (isColliding)
            {
                this.positionPrev = this.positionCurrent;
                this.positionCurrent = position;
                return true;
            }
            else
            {
                this.positionSafe = this.positionCurrent;
            }
        }

        Vector3 moveRect = position - this.positionSafe;
        Vector3 tempPositionLimitPlus;
        Vector3 tempDirection;

        if (moveRect.Equals(Vector3.zero))
        {
            this.positionPrev = this.positionCurrent;
            this.positionCurrent = position;
            return true;
        }

        // The first non-zero move away from the safe position fixes the reference direction for
        // the rest of the drag; limits are then kept separately for each side of it.
        if (float.IsNaN(this.direction.x))
        {
            this.direction = moveRect;
        }

        var dot = Vector3.Dot(moveRect, this.direction);
        if (dot >= 0f)
        {
            tempPositionLimitPlus = this.positionLimitPlus;
            tempDirection = this.direction;
        }
        else
        {
            tempPositionLimitPlus = this.positionLimitMinus;
            tempDirection = this.direction * -1f;
        }

        // A set limit is crossed when the position lies past it along the chosen direction.
        // Example: with direction (1,0,0), limit (5,0,0) and position (6,0,0) the dot is -1, so
        // the handle is moved back to the limit and false is returned.
        if (!float.IsNaN(tempPositionLimitPlus.x) && Vector3.Dot(tempPositionLimitPlus - position, tempDirection) < 0f)
        {
            if (this.onRecover != null)
            {
                this.onRecover(tempPositionLimitPlus);
                this.positionPrev = this.positionCurrent;
                this.positionCurrent = tempPositionLimitPlus;
            }
            else
            {
                Debug.LogError("No Registered Recover Function in the Slider Transition");
            }
            return false;
        }

        this.positionPrev = this.positionCurrent;
        this.positionCurrent = position;
        // The previous position becomes safe only after ConfirmSafe has waited two frames with no
        // recovery starting.
        this.StartCoroutine("ConfirmSafe", this.positionPrev);
        return true;
    }
    /// <summary>
    /// Need to be called in slider handle's OnDragEnd()
    /// </summary>
    public void dragEnd()
    {
        // Stopping both coroutines by name works because they were also started by name.
        foreach (var de in deList)
            de.onTriggerCollision -= onTriggerCollision;
        DrawableElement.IsCollisionColorChange = true;
        this.StopCoroutine("Recover");
        this.StopCoroutine("ConfirmSafe");
        this.deList.Clear();
    }

    private void onTriggerCollision(DrawableElement.DrawableElementStateT state)
    {
        // Events are ignored while a collision present at drag start persists, or while a recovery
        // is running, so no second Recover starts during one.
        if (isColliding || isRecovering) return;

        if (state != DrawableElement.DrawableElementStateT.Collision) return;
        this.StartCoroutine("Recover");
    }

    private IEnumerator ConfirmSafe(Vector3 position)
    {
        yield return null;
        yield return null;// wait for potential collision said 2 frame

        if (isRecovering) yield break;
        this.positionSafe = position;
    }
    private IEnumerator Recover()
    {
        this.isRecovering = true;
        float numFrame = 4f;
        float moveUnit = 0.1f;
        float adjustOffset = 1.3f;

        Vector3 positionCollision = this.positionCurrent;
        float localMoveUnit = moveUnit;

        do
        {
            Vector3 distanceRect = this.positionSafe - positionCollision;
            float distanceLeft = distanceRect.magnitude;
            localMoveUnit = moveUnit;

            // Steps are 0.1 units, or a quarter of the remaining distance when that is longer.
            // Example: a gap of 2 gives steps of 0.5; each later pass covers a smaller gap with
            // finer steps, until a pass runs at 0.1.
            if (distanceLeft > moveUnit * numFrame)
            {
                localMoveUnit = distanceLeft / numFrame;
            }

            Vector3 moveVector = distanceRect.normalized * localMoveUnit;

            Vector3 targetPosition = positionCollision;
            this.positionCurrent = positionCollision;
            this.positionPrev = positionCollision;

            // Each step moves the handle and waits two frames for the collision state to update.
            // The first step with no colliding element becomes the new safe position; otherwise
            // that step becomes the collision point for the next step and pass.
            while (distanceLeft > 0)
            {
                targetPosition += moveVector;
                distanceLeft -= localMoveUnit;
                if (this.onRecover != null)
                {
                    this.onRecover(targetPosition);
                    this.positionPrev = this.positionCurrent;
                    this.positionCurrent = targetPosition;
                }
                else
                {
                    Debug.LogError("No Registered Recover Function in the Slider Transition");
                }

                yield return null;
                yield return null;

                bool isNoCollision = true;
                foreach (var t in deList)
                {
                    if (t.State != DrawableElement.DrawableElementStateT.Collision) continue;
                    isNoCollision = false;
                    break;
                }
                if (isNoCollision)
                {
                    this.positionSafe = targetPosition;
                    break;
                }

                positionCollision = targetPosition;
            }

            // After a coarse pass whose last colliding point is within 0.1 of the safe position,
            // the safe position is pushed one more step away from it.
            if (localMoveUnit > moveUnit && Vector3.Distance(positionCollision, this.positionSafe) < moveUnit)
            {
                this.positionSafe += moveVector;
            }

        } while (localMoveUnit > moveUnit);

        Vector3 moveDirection = positionCollision - this.positionSafe;

        // The final safe position is moved a further 1.3 units away from the collision point. It
        // is stored as the limit on whichever side of the drag direction the collision lay.
        this.positionSafe -= moveDirection.normalized * adjustOffset;

        if (Vector3.Dot(moveDirection, this.direction) > 0)
        {
            this.positionLimitPlus = this.positionSafe;
        }
        else
        {
            this.positionLimitMinus = this.positionSafe;
        }

        if (this.onRecover != null)
        {
            this.onRecover(this.positionSafe);
            this.positionPrev = this.positionCurrent;
            this.positionCurrent = this.positionSafe;
        }
        else
        {
            Debug.LogError("No Registered Recover Function in the Slider Transition");
        }

        // Clearing the flag lets dragProcess accept moves again and lets collision events start
        // new recoveries.
        this.isRecovering = false;
    }
    void OnDestroy()
    {
        // Destroying the component mid-drag still unsubscribes from the elements and restores the
        // shared colour flag.
        DrawableElement.IsCollisionColorChange = true;
        this.dragEnd();
    }
}

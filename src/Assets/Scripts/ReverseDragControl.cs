/*
 * Aims by pulling away from where the drag began instead of at the touch point, ignoring pulls
 * shorter than minimumDragDistance. It records whether any aim angle was accepted during the drag,
 * and only then lets balls launch and keeps the arrow.
 */
using UnityEngine;

public sealed class ReverseDragControl : ForwardDragControl
{
    public float minimumDragDistance = 10f;

    Vector3 dragStartPosition;
    bool hasAimedThisDrag;

    public override void beginDragAtPosition(Vector3 position)
    {
        angleFromZeroCurrent = 0f;
        dragStartPosition = position;
        hasAimedThisDrag = false;

        NotificationServer.instance.postNotification("PlayerDragDidBegin");
    }

    public override bool dragAtPosition(Vector3 position)
    {
        Vector2 pull = position - dragStartPosition;
        // Comparing squared lengths avoids a square root; a short pull reports true without
        // changing the aim.
        if (pull.sqrMagnitude < minimumDragDistance * minimumDragDistance)
        {
            return true;
        }

        return setDragAngle(angleBetweenVector2(Vector2.down, pull) + 90f);
    }

    public override bool setDragAngle(float dragAngle, bool immediate = false)
    {
        bool accepted = base.setDragAngle(dragAngle, immediate);
        hasAimedThisDrag |= accepted;
        return accepted;
    }

    public override void dragDidEnd(bool launchBalls)
    {
        if (!hasAimedThisDrag)
        {
            clearArrow();
        }

        // Balls launch only if the caller asked for it and an angle was accepted during this drag.
        base.dragDidEnd(launchBalls && hasAimedThisDrag);
        hasAimedThisDrag = false;
    }
}

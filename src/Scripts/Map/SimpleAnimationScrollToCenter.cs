/*
 * A SimpleAnimation step that slides targetTransform along x until objectToPutInCenter lines up
 * with centerPoint. setDirection must run first: it measures the offset from the current positions
 * and fixes the start and end. moveToTime then places the target along movementCurve at the time
 * given by the controlling animator.
 */
using UnityEngine;

public sealed class SimpleAnimationScrollToCenter : SimpleAnimation
{
    public Transform targetTransform;

    public Transform objectToPutInCenter;

    public Transform centerPoint;

    public AnimationCurve movementCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

    private Vector3 startPosition;

    private Vector3 endPosition;

    private bool hasScroll;

    public override void setDirection(bool forward)
    {
        hasScroll = false;
        if (targetTransform == null || objectToPutInCenter == null || centerPoint == null)
        {
            MDebug.LogError("[SimpleAnimationScrollToCenter] Needs a targetTransform, an objectToPutInCenter and a centerPoint to scroll", gameObject);
            return;
        }

        // Only x is used. With the center at 0 and the object at 3, the offset is -3: forward
        // moves the target from x to x-3, and backward moves it from x-3 back to x.
        float offset = centerPoint.position.x - objectToPutInCenter.position.x;
        Vector3 current = targetTransform.position;
        if (forward)
        {
            startPosition = current;
            endPosition = current;
            endPosition.x += offset;
        }
        else
        {
            endPosition = current;
            startPosition = current;
            startPosition.x += offset;
        }

        hasScroll = true;
    }

    public override void moveToFront()
    {
    }

    public override void moveToTime(float time)
    {
        if (!hasScroll || targetTransform == null)
        {
            return;
        }

        SimpleAnimator animator = controllingAnimator();
        // Without an animator, the duration is 1 and time is used as the progress directly. A zero
        // duration jumps straight to the end.
        float duration = animator != null ? animator.duration : 1f;
        float progress = duration > 0f ? Mathf.Clamp01(time / duration) : 1f;
        Vector3 position = targetTransform.position;
        // LerpUnclamped lets curve values above 1 or below 0 overshoot the end points.
        position.x = Mathf.LerpUnclamped(startPosition.x, endPosition.x, movementCurve.Evaluate(progress));
        targetTransform.position = position;
    }
}

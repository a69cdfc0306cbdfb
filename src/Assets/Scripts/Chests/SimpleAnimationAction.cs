/*
 * Runs forwardAction once when forward playback reaches actionTime. setDirection(true) arms it
 * only while lastTime is below actionTime. moveToFront zeroes lastTime, and a later
 * setDirection(true) re-arms it.
 */
using System;

public sealed class SimpleAnimationAction : SimpleAnimation
{
    public float actionTime = 1f;
    public Action forwardAction;

    private bool playingForward;
    private bool actionIsDue;
    private float lastTime;

    public override void setDirection(bool forward)
    {
        playingForward = forward;
        actionIsDue = forward && lastTime < actionTime;
    }

    public override void moveToTime(float time)
    {
        lastTime = time;
        if (!playingForward || !actionIsDue || time < actionTime)
        {
            return;
        }

        actionIsDue = false;
        if (forwardAction != null)
        {
            forwardAction();
        }
    }

    public override void moveToFront()
    {
        lastTime = 0f;
    }
}

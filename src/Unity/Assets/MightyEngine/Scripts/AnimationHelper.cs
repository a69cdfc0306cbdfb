/*
 * Supplies preset easing curves and coroutine helpers that run an action after some frames, after
 * a delay, once a condition holds, or on each frame of a timed lerp. Each helper starts its
 * coroutine on the MonoBehaviour passed in, so the coroutine ends when that object is deactivated
 * or destroyed. Each helper returns the Coroutine so callers can stop it. The lerpMe overload
 * without a MonoBehaviour uses the scene's AnimationHelper instance.
 */
using System;
using System.Collections;
using UnityEngine;

public sealed class AnimationHelper : SingletonMono<AnimationHelper>
{
    public AnimationCurve easeIn = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 2f, 2f));
    public AnimationCurve easeOut = new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f), new Keyframe(1f, 1f, 0f, 0f));
    public AnimationCurve easeInEaseOut = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    public AnimationCurve linear = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    /// <summary>
    /// Overshoot rises to 1.15 at 0.65 before it settles at 1, so a value driven by it passes its
    /// target and then comes back.
    /// </summary>
    public AnimationCurve overshoot = new AnimationCurve(new Keyframe(0f, 0f, 3f, 3f), new Keyframe(0.65f, 1.15f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f));

    public AnimationCurve curveWithType(AnimationCurveType type)
    {
        switch (type)
        {
            case AnimationCurveType.EaseIn:
                return easeIn;
            case AnimationCurveType.EaseOut:
                return easeOut;
            case AnimationCurveType.EaseInOutMedium:
                return easeInEaseOut;
            case AnimationCurveType.Overshoot:
                return overshoot;
            default:
                return linear;
        }
    }

    public static Coroutine playOnNextFrame(MonoBehaviour mono, Action action)
    {
        return playAfterFrames(mono, 1, action);
    }

    public static Coroutine playAfterFrames(MonoBehaviour mono, int frames, Action action)
    {
        return mono.StartCoroutine(afterFrames(frames, action));
    }

    public static Coroutine playAfterDelay(MonoBehaviour mono, float delay, Action action)
    {
        return mono.StartCoroutine(afterDelay(delay, action));
    }

    public static Coroutine playWhenTrue(MonoBehaviour mono, Func<bool> condition, Action action)
    {
        return mono.StartCoroutine(whenTrue(condition, action));
    }

    public static Coroutine lerpMe(float duration, Action<float> lerpAction, Action completion = null)
    {
        // Returns null and runs nothing, so completion is never called when there is no instance.
        if (instance == null)
        {
            MDebug.LogError("[AnimationHelper] lerpMe() without a MonoBehaviour needs an AnimationHelper in the scene");
            return null;
        }

        return lerpMe(instance, duration, lerpAction, completion);
    }

    public static Coroutine lerpMe(MonoBehaviour mono, float duration, Action<float> lerpAction, Action completion = null, AnimationCurve curve = null)
    {
        return mono.StartCoroutine(lerp(duration, curve, lerpAction, completion));
    }

    public static Coroutine lerpMe(MonoBehaviour mono, float duration, AnimationCurve curve, Action<float> lerpAction, Action completion = null)
    {
        return mono.StartCoroutine(lerp(duration, curve, lerpAction, completion));
    }

    /// <summary>
    /// Unlike Mathf.Lerp, t is not clamped, so a lerp from 0 to 10 at t 1.2 gives 12, and
    /// overshooting curve values carry through.
    /// </summary>
    public static float lerpNoClamp(float from, float to, float t)
    {
        return from + (to - from) * t;
    }

    public static Vector3 lerpNoClamp(Vector3 from, Vector3 to, float t)
    {
        return new Vector3(lerpNoClamp(from.x, to.x, t), lerpNoClamp(from.y, to.y, t), lerpNoClamp(from.z, to.z, t));
    }

    private static IEnumerator afterFrames(int frames, Action action)
    {
        for (int i = 0; i < frames; i++)
        {
            yield return null;
        }

        if (action != null)
        {
            action();
        }
    }

    private static IEnumerator afterDelay(float delay, Action action)
    {
        // WaitForSeconds uses scaled time, so the delay stretches when Time.timeScale is lowered
        // and never ends while it is 0.
        yield return new WaitForSeconds(delay);

        if (action != null)
        {
            action();
        }
    }

    private static IEnumerator whenTrue(Func<bool> condition, Action action)
    {
        // A null condition runs the action at once, inside the StartCoroutine call, without
        // waiting a frame.
        while (condition != null && !condition())
        {
            yield return null;
        }

        if (action != null)
        {
            action();
        }
    }

    private static IEnumerator lerp(float duration, AnimationCurve curve, Action<float> lerpAction, Action completion)
    {
        float elapsed = 0f;
        // alpha starts at 0 and stays below 1 inside the loop; the call after the loop passes
        // curve(1) or 1, so the end value is exact. For example, a duration of 0.5 with 0.2 s
        // frames gives 0, 0.4, 0.8, then 1. A duration of 0 or less skips the loop.
        while (elapsed < duration)
        {
            float alpha = elapsed / duration;
            if (lerpAction != null)
            {
                lerpAction(curve != null ? curve.Evaluate(alpha) : alpha);
            }

            yield return null;
            elapsed += Time.deltaTime;
        }

        if (lerpAction != null)
        {
            lerpAction(curve != null ? curve.Evaluate(1f) : 1f);
        }

        if (completion != null)
        {
            completion();
        }
    }
}

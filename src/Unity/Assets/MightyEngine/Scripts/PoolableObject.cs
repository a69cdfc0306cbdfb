/*
 * Pooled component that can return itself to its pool after timeToLive seconds. The timer is
 * scheduled each time the object leaves the pool and cancelled when it goes back, so at most one
 * is pending.
 */
using UnityEngine;

public sealed class PoolableObject : MonoBehaviourThatPools 
{
    /// <summary>
    /// Zero or negative values, including the default -1, disable the automatic return.
    /// </summary>
    public float timeToLive = -1;
    private Coroutine timeToLiveCoroutine;

    public override void OnExitPool(MonoBehaviourObjectPool pool)
    {
        if (timeToLiveCoroutine != null)
        {
            // Stops a timer left from an earlier use so it cannot return this instance partway
            // through its new use.
            StopCoroutine(timeToLiveCoroutine);
            timeToLiveCoroutine = null;
        }

        if (timeToLive > 0f)
        {
            timeToLiveCoroutine = AnimationHelper.playAfterDelay(this, timeToLive, () =>
            {
                this.returnSelfToPool();
            });
        }
    }

    public override void returnSelfToPool()
    {
        if (timeToLiveCoroutine != null)
        {
            StopCoroutine(timeToLiveCoroutine);
            timeToLiveCoroutine = null;
        }

        base.returnSelfToPool();
    }
}

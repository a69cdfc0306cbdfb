/*
 * Pooled particle effect. startSystem restarts the system, fires its sound and can schedule a
 * return to the pool, while setSource and childToSource place it at or under a transform. On
 * re-entering the pool it runs the stored completion callback once, clears the source and callback
 * for the next user, and stops the system; subclasses override startSystem or setSource to set
 * colours first.
 */
using System;
using UnityEngine;

public class PoolableParticleSystem : MonoBehaviourThatPools 
{
	/// <summary>
	/// Seconds after startSystem before an automatic return to the pool.
	/// </summary>
	public float totalDuration = 1f;
    public string soundEvent;
    public ParticleSystem theSystem;
    public Transform sourceTransform;
    public Action completion;

    public override bool OnEnterPool(MonoBehaviourObjectPool pool)
    {
        // The base result is passed through so the pool still decides between queuing and
        // destroying.
        bool result = base.OnEnterPool(pool);

        if (this.completion != null)
        {
            this.completion();
        }

        this.sourceTransform = null;
        this.completion = null;

        theSystem.Stop();
        return result;
    }

    public override void OnExitPool(MonoBehaviourObjectPool pool)
    {
        base.OnExitPool(pool);
    }

    public virtual void startSystem(bool autoReturnToPool)
    {
        // Stopping first, children included, makes a reused instance replay from the start instead
        // of continuing.
        theSystem.Stop(true);
        theSystem.Play(true);

        SoundController.playSoundEvent(soundEvent);
        // DontRequireReceiver lets effects with no playSound method skip the call without an
        // error.
        base.gameObject.SendMessage("playSound", SendMessageOptions.DontRequireReceiver);

        if (autoReturnToPool)
        {
            AnimationHelper.playAfterDelay(this, totalDuration, () =>
            {
                this.returnSelfToPool();
            });
        }
    }
	
	public virtual void setSource(Transform source, float rotation = 0f, float zOffset = -5f)
	{
        Vector3 newPosition = source.position;
        newPosition.z += zOffset;
        base.transform.position = newPosition;
        
        // Rotations within 0.01 degrees of zero leave the current rotation unchanged.
        if (Mathf.Abs(rotation) > 0.01f)
        {
            base.transform.localEulerAngles = new Vector3(0f, 0f, rotation);
        }
	}

    public virtual void childToSource(Transform source, float rotation = 0f, float zOffset = -1f)
    {
        // Parenting makes the effect follow the source; returnObject reparents it when it goes
        // back to the pool.
        base.transform.parent = source;

        Vector3 pos = Vector3.zero;
        pos.z += zOffset;

        base.transform.localPosition = pos;

        if (Mathf.Abs(rotation) > 0.01f)
        {
            base.transform.localEulerAngles = new Vector3(0f, 0f, rotation);
        }
    }

    public void setSystemScale(float scale)
    {
        ParticleSystemScalingMode currMode = this.theSystem.main.scalingMode;
        currMode = ParticleSystemScalingMode.Local;
        // Scales the system's transform uniformly, so 2 doubles every axis.
        this.theSystem.transform.localScale = Vector3.one * scale;
    }

}

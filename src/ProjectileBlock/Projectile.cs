/*
 * Flies a pooled object from a start point to a target over a set time through
 * AnimationHelper.lerpMe, easing along travelCurve and adding a sine arc. On completion it snaps
 * to the target, plays the optional impact particle, runs the arrival callback once and returns to
 * the pool. Firing again or entering the pool stops an unfinished flight and drops its callback.
 */
using System;
using UnityEngine;

public sealed class Projectile : MonoBehaviourThatPools
{
    public AnimationCurve travelCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public float arcHeight;
    public bool faceDirectionOfTravel = true;
    public string impactParticleKey;

    Coroutine flight;
    Action onArrival;

    public void fireProjectile(Vector3 startPosition, Vector3 targetPosition, Action arrivalAction, float travelTime = 0.5f)
    {
        // Refiring mid-flight cancels the old flight; its callback is replaced and never invoked.
        if (flight != null)
        {
            StopCoroutine(flight);
            flight = null;
        }

        onArrival = arrivalAction;
        transform.position = startPosition;
        gameObject.SetActive(true);

        Vector3 previous = startPosition;
        // Travel time is floored at 0.01 seconds.
        flight = AnimationHelper.lerpMe(this, Mathf.Max(travelTime, 0.01f), (float alpha) =>
        {
            float travelled = travelCurve.Evaluate(alpha);
            Vector3 position = Vector3.LerpUnclamped(startPosition, targetPosition, travelled);
            // sin(pi·alpha) is 0 at both ends and 1 at alpha 0.5, so with arcHeight 2 the midpoint
            // sits 2 units higher; the clamp keeps the hump from going negative.
            position.y += Mathf.Sin(Mathf.Clamp01(alpha) * Mathf.PI) * arcHeight;
            transform.position = position;

            Vector3 heading = position - previous;
            // Skips tiny steps so a near-zero heading keeps the last rotation.
            if (faceDirectionOfTravel && heading.sqrMagnitude > 0.000001f)
            {
                transform.rotation = Quaternion.AngleAxis(Mathf.Atan2(heading.y, heading.x) * Mathf.Rad2Deg, Vector3.forward);
            }
            previous = position;
        }, () =>
        {
            flight = null;
            transform.position = targetPosition;
            arrive();
        });
    }

    void arrive()
    {
        if (!string.IsNullOrEmpty(impactParticleKey))
        {
            SingletonMono<ParticleController>.instance.playParticleEventAtSource(impactParticleKey, transform);
        }

        // onArrival is cleared before the call, so the callback runs at most once per flight.
        Action arrival = onArrival;
        onArrival = null;
        if (arrival != null)
        {
            arrival();
        }

        returnSelfToPool();
    }

    public override bool OnEnterPool(MonoBehaviourObjectPool pool)
    {
        if (flight != null)
        {
            StopCoroutine(flight);
            flight = null;
        }
        onArrival = null;
        return true;
    }
}

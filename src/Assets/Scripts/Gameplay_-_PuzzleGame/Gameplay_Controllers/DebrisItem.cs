/*
 * Pooled debris piece that clears its Rigidbody2D velocity whenever it goes back into the pool.
 */
using UnityEngine;

public sealed class DebrisItem : MonoBehaviourThatPools
{
    public override bool OnEnterPool(MonoBehaviourObjectPool pool)
    {
        Rigidbody2D body = GetComponent<Rigidbody2D>();
        if (body != null)
        {
            body.velocity = Vector2.zero;
        }
        return true;
    }
}

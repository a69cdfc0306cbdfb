/*
 * Relays collision and trigger entries from this object to itself and its parents by method name,
 * so a CollisionDelegate above it can handle them through handleCollision and handleTrigger.
 */
using UnityEngine;

public sealed class CollisionDelegateDelegate : MonoBehaviour
{
	public CollisionDelegateDelegate()
	{
		// Empty
	}
	
    void OnCollisionEnter2D(Collision2D collisionObject)
    {
        SendMessageUpwards("handleCollision", collisionObject);
    }

    void OnTriggerEnter2D(Collider2D collisionObject)
    {
        SendMessageUpwards("handleTrigger", collisionObject);
    }
}

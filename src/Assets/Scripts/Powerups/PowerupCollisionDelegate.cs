/*
 * Reacts when a ball enters a powerup block's trigger. Contact is ignored if collisions are
 * disabled, the collider has no Physics2DBall, or the ball was captured. Otherwise it raises the
 * ball's powerup count, starts the ball's effect, tells parent objects through SendMessageUpwards,
 * plays the hit particles and briefly flashes the swap material. It then invokes the collision
 * callback, posts notifications and plays the hit sound.
 */
using UnityEngine;

public sealed class PowerupCollisionDelegate : CollisionDelegate {
    public Animator powerUpAnimator;

    public ParticleSystem powerUpHitEffect;

    protected override void handleTrigger(Collider2D collisionObject) {
        if (ignoreCollisions) {
            return;
        }

        if (collisionObject == null) {
            return;
        }

        Physics2DBall theBall = collisionObject.gameObject.GetComponent<Physics2DBall>();
        if (theBall == null) {
            return;
        }
        
        if (theBall.ballWasCaptured) {
            return;
        }
        
        theBall.powerup++;
        theBall.startPowerupEffect();

        // Posts only on the ball's first powerup, when the count goes from 0 to 1; a second hit,
        // which makes it 2, skips this notification.
        if (theBall.powerup == 1) {
            NotificationServer.instance.postNotification("piffleBallPoweredUp");
        }

        // We should notify any local controllers that the powerup event has completed...
        SendMessageUpwards("ballDidPowerup", theBall);

        powerUpHitEffect.Play();

        RunPowerupHitMaterial();

        if (collisionCallback != null) {
            // The callback receives null in place of a collider, along with the two damage flags.
            collisionCallback(null, takeDamageFromBalls, takeDamageFromBombs);
        }

        NotificationServer.instance.postNotification("powerupBlockWasHit");

        SoundController.playSoundEvent("EVENT_Block_Hit_plusOnePowerup", null);
    }

    public void RunPowerupHitMaterial()
    {
        // On an inactive object the material is not swapped and no restore is scheduled.
        if (!gameObject.activeInHierarchy) return;
        myRenderer.material = swapMaterial;

        // Restores the original material 0.1 seconds after the swap.
        AnimationHelper.playAfterDelay(this, 0.1f, delegate() {
            myRenderer.material = originalMaterial;
        });
    }
}

/*
 * Carries out a bomb ball's explosion. It looks for a BlockController above the explosion source.
 * A solid, breakable block takes bombDamage directly. In any other case this class plays the
 * particle effect and the screen shake itself, and a non-solid or unbreakable hit block also
 * splashes its neighbours. Every explosion then plays the sound and tells the character ball
 * launcher. explodedBomb stops one ball from exploding twice, and a BombDidLaunch notification or
 * reset clears it. The observer is registered only while the component is enabled.
 */
using UnityEngine;

public sealed class BombThrower : MonoBehaviour
{
    public GameObject bombVisual;
    public string explosionParticleKey = "BLOCK_bomb_explosion_primary";
    public string explosionSoundEvent = "EVENT_Powerup_Bomb_Explode";
    public float explosionShakeIntensity = 1.5f;
    public float explosionShakeDuration = 0.75f;

    /// <summary>
    /// The last ball that exploded, compared by reference to reject a repeat explosion of the same
    /// ball.
    /// </summary>
    Physics2DBall explodedBomb;

    void OnEnable()
    {
        NotificationServer.instance.addObserver(gameObject, "BombDidLaunch", bombDidLaunch);
    }

    void OnDisable()
    {
        NotificationServer.instance.removeObserver(gameObject, "BombDidLaunch");
    }

    void bombDidLaunch()
    {
        explodedBomb = null;
    }

    public void show(bool isShowing)
    {
        if (bombVisual != null)
        {
            bombVisual.SetActive(isShowing);
        }
    }

    public void reset()
    {
        explodedBomb = null;
    }

    public void explodeBombBall(Physics2DBall bombBall, Transform explosionSource)
    {
        // A second call for the same ball does nothing, so its block damage and the launcher
        // callback happen once.
        if (bombBall == null || bombBall == explodedBomb)
        {
            return;
        }
        explodedBomb = bombBall;

        // With no explicit source the ball's own transform gives the position and the parent block
        // lookup.
        Transform source = explosionSource != null ? explosionSource : bombBall.transform;
        BlockController hitBlock = source.GetComponentInParent<BlockController>();

        MDebug.Log("[BombThrower] Bomb exploded " + (hitBlock != null ? "on " + hitBlock.name : "without hitting a block"));

        if (hitBlock != null && hitBlock.blockIsSolid() && !hitBlock.unbreakable())
        {
            hitBlock.bombDamage(true, explosionParticleKey);
        }
        else
        {
            // Particles and shake are played here only on this branch; the bombDamage branch
            // passes the particle key on instead.
            SingletonMono<ParticleController>.instance.playParticleEventAtSource(explosionParticleKey, source);
            NotificationServer.instance.postNotification("ShakeShake", new ShakeParams(explosionShakeIntensity, explosionShakeDuration));
            if (hitBlock != null)
            {
                // With no hit block, only the effects play and no blocks are damaged.
                damageBlocksAround(hitBlock);
            }
        }

        SoundController.playSoundEvent(explosionSoundEvent);
        // The launcher is told on both branches, after the sound.
        SingletonMono<PlaytimeOverseer>.instance.characterBallLauncher.bombBallDidExplode(bombBall);
    }

    void damageBlocksAround(BlockController centerBlock)
    {
        // Without a layout there is no grid cell to search around, so no splash damage is done.
        BlockLayout layout = centerBlock.layout;
        if (layout == null)
        {
            return;
        }

        var neighbours = SingletonMono<PlaytimeOverseer>.instance.levelBuilder.findBlocksAroundPosition(layout.liveColumn, layout.rowInPlayfield);
        for (int ii = 0; ii < neighbours.Count; ii++)
        {
            // The search around the block's own cell can return that block, so it is skipped to
            // avoid a second hit.
            if (neighbours[ii].controller != centerBlock)
            {
                neighbours[ii].controller.bombSplashDamage();
            }
        }
    }
}

/*
 * A pooled treasure pickup. It pops up, falls under simple gravity to a floor height, then awards
 * its reward through PlaytimeOverseer, shows a pickup note and returns itself to the pool. drop
 * starts each use: it resets the flags, picks the visual and registers with the overseer.
 * Deregistering happens either on award or on entering the pool, and isRegistered makes sure only
 * one of them reaches the overseer. awardTreasure and showNote each act at most once per drop.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class TreasureItem : MonoBehaviourThatPools
{
    public List<GameObject> treasureVisuals = new List<GameObject>();
    public float popUpSpeed = 6f;
    public float gravity = 30f;
    public float maxFallSpeed = 25f;

    BlockTreasureType treasureType;
    Vector3 velocity;
    bool isFalling;
    bool isPaused;
    bool isRegistered;
    /// <summary>
    /// hasBeenAwarded and isShowingNote make their methods run once per drop; drop clears them.
    /// </summary>
    bool hasBeenAwarded;
    bool isShowingNote;
    /// <summary>
    /// World y at which the fall stops, fixed when drop is called.
    /// </summary>
    float floorHeight;

    public void drop(BlockTreasureType theTreasure, Vector3 fromPosition, float horizontalSpeed)
    {
        treasureType = theTreasure;
        transform.position = fromPosition;
        // The item first moves up at popUpSpeed. The sideways speed never changes during the fall.
        velocity = new Vector3(horizontalSpeed, popUpSpeed, 0f);
        isFalling = true;
        isPaused = false;
        hasBeenAwarded = false;
        isShowingNote = false;
        floorHeight = findFloorHeight();

        for (int ii = 0; ii < treasureVisuals.Count; ii++)
        {
            if (treasureVisuals[ii] != null)
            {
                // Only the visual whose GameObject name equals the treasure type's enum name stays
                // active; all others are hidden.
                treasureVisuals[ii].SetActive(treasureVisuals[ii].name == theTreasure.ToString());
            }
        }

        SingletonMono<PlaytimeOverseer>.instance.registerFallingTreasure(this);
        isRegistered = true;
        SoundController.playSoundEvent("EVENT_Treasure_Drop_collectable");
    }

    static float findFloorHeight()
    {
        // The floor is the LowerEdgeCollector's y when one exists, otherwise the player's y.
        LowerEdgeCollector floor = FindObjectOfType<LowerEdgeCollector>();
        if (floor != null)
        {
            return floor.transform.position.y;
        }
        return SingletonMono<PlaytimeOverseer>.instance.playerPosition().y;
    }

    void Update()
    {
        if (!isFalling || isPaused)
        {
            return;
        }

        // With velocity.y 6, gravity 30 and a 0.1 s frame, velocity.y drops to 3. The fall speed
        // is capped at maxFallSpeed.
        velocity.y = Mathf.Max(velocity.y - gravity * Time.deltaTime, -maxFallSpeed);
        transform.position += velocity * Time.deltaTime;

        if (transform.position.y <= floorHeight)
        {
            // The position is clamped to the floor before awarding, so the note appears at floor
            // height.
            Vector3 landed = transform.position;
            landed.y = floorHeight;
            transform.position = landed;
            awardTreasure();
            showNote();
        }
    }

    public void pauseFall(bool paused)
    {
        isPaused = paused;
    }

    public void awardTreasure()
    {
        if (hasBeenAwarded)
        {
            return;
        }
        // Clearing isFalling stops Update from moving the item further.
        hasBeenAwarded = true;
        isFalling = false;

        PlaytimeOverseer overseer = SingletonMono<PlaytimeOverseer>.instance;
        float xPosition = transform.position.x;
        switch (treasureType)
        {
            case BlockTreasureType.ball_standard:
                overseer.awardNewBall(BallType.standard, xPosition);
                SoundController.playSoundEvent("EVENT_Ball_Collect");
                break;
            case BlockTreasureType.ball_gold:
                overseer.awardNewBall(BallType.super, xPosition);
                SoundController.playSoundEvent("EVENT_Ball_Collect");
                break;
            case BlockTreasureType.megaScope:
                overseer.collectMegascope();
                break;
            case BlockTreasureType.gem:
                overseer.increaseObjectiveCurrentCount(LevelObjectiveMode.gems, 1);
                break;
            // Other treasure types give no reward here, but they are still logged and
            // deregistered.
            default:
                break;
        }

        MDebug.Log("[TreasureItem] Collected " + treasureType);
        deregister();
    }

    public void showNote()
    {
        if (isShowingNote)
        {
            return;
        }
        isShowingNote = true;
        isFalling = false;

        for (int ii = 0; ii < treasureVisuals.Count; ii++)
        {
            if (treasureVisuals[ii] != null)
            {
                treasureVisuals[ii].SetActive(false);
            }
        }

        LootPickupNotes.showNote(treasureType, transform.position);
        // Returning to the pool triggers OnEnterPool, whose deregister does nothing if
        // awardTreasure already ran.
        returnSelfToPool();
    }

    void deregister()
    {
        if (!isRegistered)
        {
            return;
        }
        isRegistered = false;
        SingletonMono<PlaytimeOverseer>.instance.deregisterFallingTreasure(this);
    }

    public override bool OnEnterPool(MonoBehaviourObjectPool pool)
    {
        isFalling = false;
        isPaused = false;
        // An item pooled before landing is removed from the overseer's falling list here.
        deregister();
        return true;
    }
}

using UnityEngine;
using System;
using System.Runtime.CompilerServices;
using FullSerializer;

/// <summary>
/// Moves a block through row advances, retreats and the final hop onto the player. rowInPlayfield
/// counts downward from zeroPosition.y, so a higher row means a lower y.
/// </summary>
public sealed class BlockLayout : MonoBehaviour
{
    public AnimationCurve advanceRowCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public AnimationCurve doubleAdvanceRowCurve = AnimationCurve.Linear(0, 0, 1, 1);

    [Header("Block Advance onto Player")]
    public AnimationCurve advanceOntoPlayerXCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public AnimationCurve advanceOntoPlayerYCurve = AnimationCurve.Linear(0, 0, 1, 1);

    AnimationCurve advanceRowCurveToUse;

    SVGImporter.SVGRenderer[] blockSVGRenderers = null;

    int advanceMultiplier = 1;
    Vector3 targetPos = Vector3.zero;

    // Some vars for the advanceOnPlayer function
    bool advancingOnPlayer = false;
    float startPositionX = 0;
    float startPositionY = 0;
    float endPositionX = 0;
    float endPositionY = 0;

    // Are we managing this block after it has advanced once
    bool hasAdvancedOnce = false;
    Vector3 thePosition;

    // Some vars for the advance onto player effect
    bool jumpOnPlayerEffects = false;
    const float lowBlockAnimationTriggerTime = 0.85f;

    #region Accessors
    public BlockType blockType
    {
        get;
        set;
    }

    public int rowInPlayfield
    {
        get;
        set;
    }

    public int columnSpawnedIn
    {
        get;
        set;
    }

    public int rowIndex
    {
        get;
        set;
    }

    public bool blockIsActive
    {
        get;
        set;
    }

    public int liveColumn
    {
        get
        {
            // Uses the spawn column until a level builder exists and a ball has been launched.
            // After that the column is read from the world position, since the block may have
            // moved.
            if (SingletonMono<PlaytimeOverseer>.instance.levelBuilder == null || SingletonMono<PlaytimeOverseer>.instance.ballsLaunchedThisLevel == 0)
                return columnSpawnedIn;

            return SingletonMono<PlaytimeOverseer>.instance.levelBuilder.blockPositionFromWorldPosition(transform.position).x;
        }
    }

    public BlockController controller
    {
        get;
        private set;
    }
    #endregion

    public void appearAtColumn(int theColumn, bool overrideAdvancedOnceFunctionality=false)
    {
        rowInPlayfield = 0;
        columnSpawnedIn = theColumn;
        // Passing true skips the column snap in the next prepareAdvance or prepareRetreat.
        hasAdvancedOnce = overrideAdvancedOnceFunctionality;
        blockIsActive = true;
        gameObject.SetActive(true);
        controller.pauseMovementAbilities(false);
    }


    void Awake()
    {
        controller = GetComponent<BlockController>();
    }


    public void prepareRetreat(float spacing, Vector3 zeroPosition)
    {
        // If the block hasn't been managed, it should appear in the proper column
        if (!hasAdvancedOnce)
        {
            gameObject.SetActive(true);
            thePosition = transform.position;
            // Example: zeroPosition.x -3, spacing 1.5, column 2 gives x 0.
            thePosition.x = zeroPosition.x + (spacing * columnSpawnedIn);
            transform.position = thePosition;

            hasAdvancedOnce = true;
        }

        // Set up the advance vars
        startPositionY = zeroPosition.y;
        // Example: zero y 5, spacing 1, row 3 gives start y 2. A retreat with multiplier 1 then
        // ends at y 3. advanceMultiplier is not recomputed here, so it keeps its value from the
        // last prepareAdvance.
        startPositionY -= (spacing * (rowInPlayfield));
        endPositionY = startPositionY;
        endPositionY += (spacing * advanceMultiplier);

        // Must come before advance(0). It resets thePosition from the snapped transform, and
        // advance writes thePosition back, x included.
        resetAdvanceOnPlayerParameters();

        // Run the advance animation at 0.0f once to put the block in the proper position
        advance(0.0f);
        advanceRowCurveToUse = advanceRowCurve;

        // The last row gets rended a bit differently so that the block does not
        // advance past the L_END row if it is the first advance.
        if (inLastRow())
        {
            // Override position data if the block will be advancing on player.
            thePosition.x = zeroPosition.x + (spacing * columnSpawnedIn);
            advancingOnPlayer = false;
        }

        controller.pauseMovementAbilities(false);
        controller.blockWillAdvance(-1);
    }



    public void prepareAdvance(float spacing, Vector3 zeroPosition)
    {
        // Determine if this block will advance a single time or double
        updateAdvanceMultplier(hasAdvancedOnce);

        // If the block hasn't been managed, it should appear in the proper column
        if (!hasAdvancedOnce)
        {
            gameObject.SetActive(true);
            thePosition = transform.position;
            thePosition.x = zeroPosition.x + (spacing * columnSpawnedIn);
            transform.position = thePosition;

            hasAdvancedOnce = true;
        }


        // Set up the advance vars
        startPositionY = zeroPosition.y;
        startPositionY -= (spacing * rowInPlayfield);
        endPositionY = startPositionY;
        // Example: start y 2, spacing 1, multiplier 2 gives end y 0.
        endPositionY -= (spacing * advanceMultiplier);

        resetAdvanceOnPlayerParameters();

        // Run the advance animation at 0.0f once to put the block in the proper position
        advance(0.0f);
        advanceRowCurveToUse = (advanceMultiplier == 2) ? doubleAdvanceRowCurve : advanceRowCurve;

        // The last row gets rended a bit differently so that the block does not
        // advance past the L_END row if it is the first advance.
        if (inLastRow())
        {
            // Are we on our jump on player animation
            jumpOnPlayerEffects = true;
            // advance() now returns early, so this block moves only through advanceOntoPlayer.
            advancingOnPlayer = true;
            controller.pauseMovementAbilities(true);

            // Override position data if the block will be advancing on player.
            startPositionX = transform.position.x;
            // Lands 1.5 units right of the character, jittered by up to 0.15 either way.
            // endPositionY also drops one unit below the one-row target.
            endPositionX = SingletonMono<PlaytimeOverseer>.instance.characterAnimator.characterGeo.transform.position.x + 1.5f;
            endPositionY--;
            endPositionX += MightyRandom.Range(-0.15f, 0.15f);

            // Stays on this layer until advanceOntoPlayer completes or the next prepare call
            // resets it to Default.
            setSVGSortingOrder("Particles Front");
        }

        controller.blockWillAdvance(1);
    }


    /// <summary>
    /// Block should not rotate if there is nothing below it to bounce off of
    /// </summary>
    /// <param name="hasAdvanced">If set to <c>true</c> this block has advanced.</param>
    void updateAdvanceMultplier(bool hasAdvanced)
    {
        // Reset on every call, so a double advance never carries over to the next turn.
        advanceMultiplier = 1;

        // Must advance at least once to determine if block will be rotating
        if (hasAdvanced == false) 
        {
            return;
        }

        // Do not adjust advnce on last row
        if (rowInPlayfield == SingletonMono<PlaytimeOverseer>.instance.rowsInPlayfield - 1)
        {
            return;
        }

        // Only do this until the player has thrown a ball
        if (SingletonMono<PlaytimeOverseer>.instance.hasNothrownABallThisLevel())
        {
            return;                         
        }

        bool isAnchor = blockType == BlockType.anchor;

        // Only an anchor with an empty cell directly below drops two rows. The cell is checked in
        // the spawn column, not liveColumn.
        if (isAnchor && !isThereABlockBelow())
        {
            advanceMultiplier = 2;
        }

    }

    /// <summary>
    /// Advance the block position between rows. (This if for beginning of loop)
    /// </summary>
    /// <param name="lerpValue">Lerp value.</param>
    public void advance(float lerpValue)
    {
        // Robustify: PlaytimeOverseer.lastAdvancedWasTilt skips advanceRowCurve initialization (except when resuming row advance).
        if (advanceRowCurveToUse == null)
            advanceRowCurveToUse = advanceRowCurve;

        // Do not vertically advance blocks that are moving onto the player
        if (advancingOnPlayer == true)
            return;

        // lerpNoClamp lets a curve that overshoots 0..1 carry the block past its end row.
        thePosition.y = AnimationHelper.lerpNoClamp(startPositionY, endPositionY, advanceRowCurveToUse.Evaluate(lerpValue));
        transform.position = thePosition;
    }


    /// <summary>
    /// Animate a small hop onto the player position. Removes current block
    /// </summary>
    public void advanceOntoPlayer(float advanceTime, Action triggerEvent = null)
    {
        // Expects prepareAdvance to have run for a last-row block. Otherwise start and end X are
        // the 0 left by resetAdvanceOnPlayerParameters.
        AnimationHelper.lerpMe(this, advanceTime, lerpValue => {
                
            targetPos.x = AnimationHelper.lerpNoClamp(startPositionX, endPositionX, advanceOntoPlayerXCurve.Evaluate(lerpValue));
            targetPos.y = AnimationHelper.lerpNoClamp(startPositionY, endPositionY, advanceOntoPlayerYCurve.Evaluate(lerpValue));

            transform.position = targetPos;

            // Fires once, on the first frame past 85% of the hop, and only if prepareAdvance set
            // jumpOnPlayerEffects. The flag is cleared afterwards.
            if (lerpValue > lowBlockAnimationTriggerTime && jumpOnPlayerEffects)
            {
                // If another method has been provided, execute that method first
                if (triggerEvent != null)
                    triggerEvent();
                
                NotificationServer.instance.postNotification("ShakeShake", new ShakeParams(2.5f, 1.0f));
                SoundController.playSoundEvent("EVENT_Block_fly_death");
                jumpOnPlayerEffects = false;
            }

        }, () => {
            setSVGSortingOrder("Default");
        });
    }


    /// <summary>
    /// Determines whether this instance is in last row.
    /// </summary>
    /// <returns><c>true</c> if this instance is in last row; otherwise, <c>false</c>.</returns>
    public bool inLastRow()
    {
        // Check if row is exceeding rows in playfield
        if (rowInPlayfield > SingletonMono<PlaytimeOverseer>.instance.rowsInPlayfield - 1)
            return true;

        return false;
    }
    

    /// <summary>
    /// Called after the advance / retreat lerp finishes
    /// </summary>
    /// <param name="direction">Direction.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void finishAdvancePart1(int direction=1)
    {
        // Update the row when the block is finished
        rowInPlayfield += (advanceMultiplier * direction);
    }


    /// <summary>
    /// Second finish advance step for animation timing.
    /// </summary>
    /// <param name="direction">Direction.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void finishAdvancePart2(int direction = 1)
    {
        controller.blockDidAdvance(direction);
    }


    /// <summary>
    /// Force destroy the block when game state changes to victory.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void forceDestroyBlock()
    {
        SingletonMono<PlaytimeOverseer>.instance.levelBuilder.returnToPool(gameObject, true);
    }


    /// <summary>
    /// Determine whether there is a block beneath this instance. true -> block beneath
    /// </summary>
    /// <returns><c>true</c> if this instance is block below; otherwise, <c>false</c>.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    bool isThereABlockBelow()
    {
        // row + 1 is the cell below, because rows count downward.
        Vector2i blockPosition = new Vector2i(columnSpawnedIn, rowInPlayfield+1);
        return SingletonMono<PlaytimeOverseer>.instance.levelBuilder.doesPositionContainBlock(blockPosition);
    }


    /// <summary>
    /// Determine if this block is considered solid
    /// </summary>
    /// <returns><c>true</c> if this instance is block is solid; otherwise, <c>false</c>.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool blockIsSolid()
    {
        return BlockController.blockTypeIsSolid(blockType);
    }


    /// <summary>
    /// Set the block SVG sorting order. This is can be performance heavy.
    /// </summary>
    void setSVGSortingOrder(string layerKey)
    {
        // Cached on first use, inactive children included. Renderers added later are picked up
        // only while the cache is empty.
        if (blockSVGRenderers == null || blockSVGRenderers.Length == 0)
        {
            blockSVGRenderers = transform.GetComponentsInChildren<SVGImporter.SVGRenderer>(true);
        }

        for (int i = 0; i < blockSVGRenderers.Length; i++)
        {
            blockSVGRenderers[i].sortingLayerName = layerKey;
        }
    }

    void resetAdvanceOnPlayerParameters()
    {
        jumpOnPlayerEffects = false;

        setSVGSortingOrder ("Default");

        endPositionX = 0;
        startPositionX = 0;
        targetPos = Vector3.zero;
        thePosition = transform.position;
        advancingOnPlayer = false;
    }

}

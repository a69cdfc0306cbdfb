/*
 * Drives one playfield block: it holds the block's type, rotation, hit points and count label, and
 * turns ball hits, bomb blasts, heals and row advances into animation, sound and particle calls.
 * CollisionDelegate children are wired through setupBlocks so that every ball contact reaches
 * childCollision. childCollision routes the contact to damage, bomb explosion or a pickup hit.
 * When hit points fall to zero, prepForDestruction plays the death animation and then
 * blockWasDestroyed resets the block and reports to PlaytimeOverseer. NotificationServer observers
 * are added in OnEnable and removed in OnDisable, and resetBlock deactivates the object, so each
 * reuse starts from cleared state. Static helpers parse lowercase type names and sort BlockType
 * values into groups.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public sealed class BlockController : MonoBehaviour
{
    /// <summary>
    /// One comparer instance shared by all blocks, created once when the class is first used.
    /// </summary>
    public static readonly BlockTypeComparer BlockTypeDictionaryComparer = new BlockTypeComparer();
    /// <summary>
    /// Static, so it is shared by every block. ApplicationQuitting sets it once quitting starts and
    /// nothing shown sets it back, so from then on OnDisable skips all of its cleanup.
    /// </summary>
    private static bool applicationIsQuitting = false;

    [Header("Configuration")]
    public BlockTreasure treasure;

    [Header("Sub-objects")]
    public CollisionDelegate collisionDelegate;

    public Transform blockVisualsParent;

    [Header("Animation")]
    public AnimationCurve insertNewBlockLerpCurve;

    public Material blockHitMaterial;
    public Material blockDefaultMaterial;
    public SimpleAnimator scaleOnDeathAnim;
    public SimpleAnimator piffleDropper;
    public GameObject passiveBlockEffect;
    public ParticleSystem spawnBlockEffect;

    public BlockAnimator myBlockAnimator;

    /// <summary>
    /// Balls this block is holding. capturedAnBall adds to it and uncaptureBalls always empties it.
    /// </summary>
    private List<Physics2DBall> capturedBalls = new List<Physics2DBall>();
    /// <summary>
    /// Filled on first use by randomBlockAngle and kept for the block's lifetime.
    /// </summary>
    private LootDropTable angleTable = new LootDropTable();
    /// <summary>
    /// Borrowed from BlockNumberParent on the first generateLabel call and then kept. OnDisable and
    /// resetBlock only hide it and never give it back.
    /// </summary>
    private SVGDigitDisplay myCountLabel;
    /// <summary>
    /// Set before explosion damage so that playDestroyedEffect skips the normal death particle.
    /// resetBlock clears it.
    /// </summary>
    private bool wasDestroyedByExplosion = false;
    /// <summary>
    /// Set once the death animation starts, so childCollision ignores further hits while the block
    /// shrinks. resetBlock clears it.
    /// </summary>
    private bool blockIsDying = false;
    /// <summary>
    /// False until the first setHitPoints after a reset, which records startingHitPoints.
    /// </summary>
    private bool isStartingHPSet = false;
    /// <summary>
    /// Lets setBlockType wire the collision delegates only once.
    /// </summary>
    private bool hasSetupBlocks = false;
    private BlockSpinner[] mySpinners;
    private BlockSlider slider;
    /// <summary>
    /// Guards bombSplashDamage so that overlapping splashes don't stack while a splash lerp is
    /// running.
    /// </summary>
    private bool isTakingSplashDamage = false;
    private PoolableObject polymorphTransformEffect;
    private bool blockEffectWasApplied = false;
    /// <summary>
    /// Number of row advances left before a non-solid block vanishes. resetBlock sets it to 999
    /// until setStarLife gives a real value.
    /// </summary>
    private int starLife;
    private Rigidbody2D myRigidBody;
    private Collider2D myCollider;
    /// <summary>
    /// Layer restored by revertColliderLayer. This starting value is used if setColliderLayer was
    /// never called.
    /// </summary>
    private int oldLayer = 9;

    public string destroyedEffectName { get; private set; }
    public BlockLayout layout { get; private set; }
    public int currentHitPoints { get; private set; }
    public int startingHitPoints { get; private set; }

    public BlockType blockType { get; private set; }
    public BlockType secondaryBlockType { get; private set; }
    public float secondaryBlockAngle { get; private set; }

    public string blockTypeString { get; private set; }
    public Color[] blockColors { get; private set; }

    /// <summary>
    /// Counts BallsLaunchStarted notes since the last enable. It gates ooze growth and sinkhole
    /// exit updates in blockDidAdvance.
    /// </summary>
    public int ballLaunchesObserved { get; private set; }

    public bool isCurrentlySpawning { get; set; }

    public bool isActivelyPolymorphing { get; set; }

    private void Awake()
    {
        // Cached once. Row and column lookups in advance, idle and bomb code read it.
        layout = GetComponent<BlockLayout>();
        // These checks only log. A null delegate or visual parent will still fail later when it is
        // used.
        if (collisionDelegate == null)
        {
            MDebug.LogError("[BLOCK CONTROLLER] Null reference on the collision delegate field for block prefab name = " + name + ".");
        }
        if (blockVisualsParent == null)
        {
            MDebug.LogError("[BLOCK CONTROLLER] Null reference on the block visual parent field for block prefab name = " + name + ".");
        }
        // The visual parent must stay at unit scale. A non-unit scale is reported but not
        // corrected.
        if (blockVisualsParent != null && blockVisualsParent.localScale != Vector3.one)
        {
            MDebug.LogError("[BLOCK CONTROLLER] Visual parent that is not the right scale. Name = " + name + ". Scale is = " + blockVisualsParent.localScale);
        }

        // Subscribes to the static quit event. OnDestroy removes the subscription so the destroyed
        // block isn't called.
        Application.quitting += this.ApplicationQuitting;
    }

    private void OnEnable()
    {
        ballLaunchesObserved = 0;
        // The second format string adds the object name as a per-block loop id, so OnDisable can
        // stop this block's loop without stopping the loops of other blocks of the same type.
        if (blockType != BlockType.none)
        {
            SoundController.playLoopingEvent(string.Format("EVENT_Block_ActiveLoop_{0}", this.blockTypeString),
                                      string.Format("EVENT_Block_ActiveLoop_{0}_{1}", this.blockTypeString, this.gameObject.name));
        }
        if (myBlockAnimator == null)
        {
            // Lazy fallback for prefabs whose animator field was left empty.
            myBlockAnimator = GetComponent<BlockAnimator>();
        }

        // Observers are keyed by gameObject, which lets the matching removeObserver calls in
        // OnDisable remove them by name.
        NotificationServer.instance.addObserver(gameObject, "BallsLaunchStarted", BallsLaunchStarted);
        NotificationServer.instance.addObserver(gameObject, "AnimateFreezeMove", animateFreezeMove);
        NotificationServer.instance.addObserver(gameObject, "UnfreezeBoard", animateSolidBlockIdles);
        NotificationServer.instance.addObserver(gameObject, "UncaptureAllBalls", uncaptureAllBalls);

        // Clears the splash guard so a block that comes back into use can take splash damage
        // again.
        isTakingSplashDamage = false;
    }

    private void OnDisable()
    {
        // While quitting, the label, sound and notification cleanup is skipped entirely.
        if (applicationIsQuitting)
            return;

        if (myCountLabel != null)
        {
            myCountLabel.gameObject.SetActive(false);
        }
        if (blockType != BlockType.none)
        {
            SoundController.stopLoopingEvent(string.Format("EVENT_Block_ActiveLoop_{0}_{1}", this.blockTypeString, this.gameObject.name));
        }

        NotificationServer.instance.removeObserver(gameObject, "BallsLaunchStarted");
        NotificationServer.instance.removeObserver(gameObject, "AnimateFreezeMove");
        NotificationServer.instance.removeObserver(gameObject, "UnfreezeBoard");
        NotificationServer.instance.removeObserver(gameObject, "UncaptureAllBalls");
    }

    private void OnDestroy()
    {
        // Repeats the removal of the capture observer when the object is destroyed, then drops the
        // quit handler added in Awake.
        NotificationServer.instance.removeObserver(gameObject, "UncaptureAllBalls");

        Application.quitting -= this.ApplicationQuitting;
    }

    private void ApplicationQuitting()
    {
        applicationIsQuitting = true;
    }

    public void setStarLife(int currentRow)
    {
        // Solid blocks don't use starLife; they are removed through hit points instead.
        if (!blockIsSolid())
        {
            // Negative rows count as row 0, so life never exceeds the value for the top row.
            if (currentRow < 0)
            {
                currentRow = 0;
            }
            if (this.blockType == BlockType.star ||
                this.blockType == BlockType.gem)
            {
                //stars are only life 4 so they do not dissapear while falling
                starLife = 4 - currentRow;
                // Pushes the new life to any child with a setStarLife method. Children without one
                // are skipped.
                this.BroadcastMessage("setStarLife", this.starLife, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                // Other non-solid blocks last until they pass the bottom. For example, with
                // rowsInPlayfield 8 and currentRow 2, starLife = 8 + 1 - 2 = 7.
                starLife = SingletonMono<PlaytimeOverseer>.instance.rowsInPlayfield + 1 - currentRow;
            }
        }
    }

    public void healBlock(DocBlockMeta docBlockMeta, float blockIndexAlpha, float healingEffectDuration)
    {
        // Staggers heals across blocks. blockIndexAlpha 0.5 with healingEffectDuration 2 waits 1
        // second. The alpha is clamped, so the delay never exceeds the duration.
        float lerpDuration = Mathf.Clamp01(blockIndexAlpha) * healingEffectDuration;
        AnimationHelper.playAfterDelay(this, lerpDuration,
            () =>
            {
                int previous = this.currentHitPoints;
                // The heal amount is computed when the delay fires, from the hit points at that
                // moment, not when healBlock is called.
                int newHitPoints = this.currentHitPoints + docBlockMeta.getAmountToHeal(this.currentHitPoints);
                float highlightDuration = 1f;
                SingletonMono<ParticleController>.instance.playParticleEventAsChildOfSource("BLOCK_Healing", transform, 0f);
                myBlockAnimator.animateDocBlockHeal();
                AnimationHelper.lerpMe(this, highlightDuration, (float alpha) =>
                    {
                        // Counts the label up over the highlight time. The (int) cast truncates,
                        // so the final callback below sets the exact target.
                        this.setHitPoints((int) Mathf.Lerp(previous, newHitPoints, alpha));
                    }, () =>
                    {
                        this.setHitPoints(newHitPoints);
                    });
                // Unlike bombSplashDamage, this doesn't check for a missing label, so a label must
                // already exist from generateLabel.
                myCountLabel.highlight(highlightDuration, Color.green);
            }
        );
    }

    public void bombSplashDamage()
    {
        // Blocks at zero or below, or already mid-splash, are skipped.
        if (this.currentHitPoints <= 0 || isTakingSplashDamage)
            return;
        int previous = this.currentHitPoints;
        // Cuts hit points to 70%, rounded up: 10 becomes 7, 3 becomes ceil(2.1) = 3, and 1 stays
        // 1. Together with the floor of 1 in setHitPoints, splash damage never destroys a block.
        int newHitPoints = Mathf.CeilToInt(this.currentHitPoints * 0.7f);
        float lerpDuration = 1.5f;

        myBlockAnimator.animateSplashDamage();

        AnimationHelper.lerpMe(this, lerpDuration,
            (float alpha) =>
            {
                this.setHitPoints((int) Mathf.Lerp(previous, newHitPoints, alpha));
                // The guard is set inside each lerp step and cleared when the lerp completes, so
                // it stays true for the whole 1.5 second count-down.
                this.isTakingSplashDamage = true;
            },
            () =>
            {
                this.isTakingSplashDamage = false;
            }
        );
        // Uses Unity's object truth test, so a destroyed label also counts as missing.
        if (myCountLabel)
        {
            myCountLabel.highlight(lerpDuration, Color.red);
        }
    }

    public void setHitPoints(int hitPoints)
    {
        // An equal value returns early, so the label isn't regenerated. resetBlock sets hit points
        // to -99 so that the first real value after a reset always passes this check.
        if (hitPoints == currentHitPoints)
            return;

        currentHitPoints = hitPoints;
        // Floors at 1. Calling setHitPoints(0) leaves the block with 1 hit point; only damage can
        // take it to zero or below.
        if (currentHitPoints < 1)
        {
            currentHitPoints = 1;
        }

        if (!isStartingHPSet)
        {
            // Only the first value set after a reset is adjusted. Sliding ice gets a random bonus
            // from MightyRandom.Range(0, currentHitPoints), so 10 hit points become somewhere from
            // 10 up to about 20.
            if (this.blockType == BlockType.iceLeftRight)
            {
                currentHitPoints += MightyRandom.Range(0, currentHitPoints);
            }

            // The adjusted value becomes the starting hit points for this life of the block.
            startingHitPoints = currentHitPoints;
            isStartingHPSet = true;
        }
        // Every real change reaches generateLabel, which borrows a label if needed and shows the
        // new number.
        this.generateLabel();
    }

    public void setupBlocks()
    {
        // The main delegate and every other child delegate report contacts to childCollision and
        // share the same hit and default materials.
        this.collisionDelegate.Setup(childCollision, this.blockHitMaterial, this.blockDefaultMaterial);
        CollisionDelegate[] childDelegates = GetComponentsInChildren<CollisionDelegate>();
        for (int i = 0; i < childDelegates.Length; i++)
        {
            // GetComponentsInChildren also returns the main delegate, so it is skipped here to
            // avoid setting it up twice.
            if (this.collisionDelegate != childDelegates[i])
            {
                childDelegates[i].Setup(childCollision, this.blockHitMaterial, this.blockDefaultMaterial);
            }
        }
        this.hasSetupBlocks = true;
    }

    public void forceBlockType(BlockType theType)
    {
        // Sets only the type value. Unlike changeBlockToType, it leaves blockTypeString, visuals,
        // colors, death effect and treasure as they were.
        this.blockType = theType;
    }

    public void setBlockType(BlockType theType, BlockType secondaryType = BlockType.none)
    {
        // Collision wiring has to exist before the first type change, because changeBlockToType
        // resets the delegate.
        if (!hasSetupBlocks)
        {
            this.setupBlocks();
        }
        this.changeBlockToType(theType);
        this.changeSecondaryType(secondaryType);
    }

    public void moveToNextRotation()
    {
        TilesetMeta currentSetMeta = TilesetController.tileForType(this.blockType);
        // Tilesets that can't rotate ignore the request.
        if (!currentSetMeta.canRotate)
            return;

        Vector3 curRotation = this.collisionDelegate.transform.localEulerAngles;
        // Rounding removes drift in the Euler angles read back from the transform; for example
        // 89.9999 + 90 becomes 180.
        float newAngle = Mathf.Round(curRotation.z + 90);

        SVGImporter.SVGAsset svgToBeUsed = currentSetMeta.svgForRotation(newAngle);
        // Steps on by further 90° turns until the tileset has an SVG for the angle. Angles are
        // passed on as they are, so they can go past 360.
        while (svgToBeUsed == null)
        {
            //Handles weird corner cases where an SVG was not provided for the angle we tried and failed to set
            newAngle = Mathf.Round(newAngle + 90);
            svgToBeUsed = currentSetMeta.svgForRotation(newAngle);
        }

        Vector3 newRotation = new Vector3(0, 0, newAngle);
        this.collisionDelegate.transform.localEulerAngles = newRotation;
        this.collisionDelegate.theSVG.vectorGraphics = svgToBeUsed;

        // The visual parent is rotated only when the animator doesn't handle rotation itself.
        if (myBlockAnimator == null || !myBlockAnimator.IsRotatedAnimator())
        {
            this.blockVisualsParent.localEulerAngles = newRotation;
        }
    }

    public void setBlockAngle(bool random, float angle = 0f, bool secondary = false)
    {
        // Secondary angles are only stored. Nothing visual turns.
        if (secondary)
        {
            if (random)
            {
                this.secondaryBlockAngle = randomBlockAngle();
            }
            else
            {
                this.secondaryBlockAngle = angle;
            }
            return;
        }

        TilesetMeta currentSetMeta = TilesetController.tileForType(this.blockType);
        if (currentSetMeta.canRotate)
        {
            SVGImporter.SVGAsset angleSvg = null;
            if (random)
            {
                angle = randomBlockAngle();
                angleSvg = currentSetMeta.svgForRotation(angle);
                // With a random angle that has no SVG, it calls itself again with random still
                // true, so a fresh angle is drawn each time until one has an SVG.
                if (angleSvg == null)
                {
                    setBlockAngle(random, angle);
                    return;
                }
            }
            else
            {
                // An explicit angle with no SVG logs and returns early, which also skips
                // resetAnimation.
                angleSvg = currentSetMeta.svgForRotation(angle);
                if (angleSvg == null)
                {
                    MDebug.LogError($"[BlockController] Block Type {this.blockType} does not have an SVG set for rotation: {angle}");
                    return;
                }
            }
            Vector3 rotateVector = new Vector3(0, 0, angle);
            this.collisionDelegate.transform.localEulerAngles = new Vector3(0, 0, angle);
            this.collisionDelegate.theSVG.vectorGraphics = angleSvg;

            if (myBlockAnimator == null || !myBlockAnimator.IsRotatedAnimator())
            {
                this.blockVisualsParent.localEulerAngles = rotateVector;
            }
        }
        // Runs for every primary call that reaches here. Non-rotating types still reset their
        // animator, using the angle that was passed in.
        this.resetAnimation(angle);
    }

    private float randomBlockAngle()
    {
        // Filled once with four equal weights, one for each quarter turn.
        if (angleTable.tableIsEmpty())
        {
            angleTable.addEntry(new LootEntry("0", 100));
            angleTable.addEntry(new LootEntry("90", 100));
            angleTable.addEntry(new LootEntry("180", 100));
            angleTable.addEntry(new LootEntry("270", 100));
        }
        // The bag is reset before each draw, so each call draws from all four entries.
        angleTable.resetBag();
        // The drawn entry is a string and is parsed back to a float; a parse failure gives 0.
        float result = MathfExtensions.parseFloat(angleTable.dropLoot(), 0f);
        return result;
    }

    public void changeBlockToType(BlockType theType)
    {
        // Visuals, colors and treasure are refreshed only when the type really changes.
        if (blockType != theType)
        {
            this.blockType = theType;
            this.blockTypeString = this.blockType.ToString();
            // Turns the delegate object off and back on, then resets it, so it starts from its
            // default look for the new type.
            this.disableAllBlocks();
            this.collisionDelegate.gameObject.SetActive(true);
            this.collisionDelegate.resetBlock();
            // Colors and the death effect name come from the delegate after its reset.
            this.blockColors = this.collisionDelegate.getBlockColors();
            this.destroyedEffectName = this.collisionDelegate.blockDeathName;
            // Crate types force their matching treasure whenever the type changes to them.
            if (this.blockType == BlockType.ballCrate)
            {
                treasure.setTreasure(BlockTreasureType.ball_standard);
            }
            else if (this.blockType == BlockType.goldBallCrate)
            {
                treasure.setTreasure(BlockTreasureType.ball_gold);
            }
        }
        // Runs on every call for ball crates, even when the type didn't change, so the crate icon
        // is refreshed.
        if (this.blockType == BlockType.ballCrate)
        {
            SingletonMono<CraftingController>.instance.updatePiffleCrateIcon(this);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void changeSecondaryType(BlockType theType)
    {
        if (secondaryBlockType != theType)
        {
            this.secondaryBlockType = theType;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void overrideBlockSVG(SVGImporter.SVGAsset svg)
    {
        // Replaces the main sprite only. collisionDelegate.resetBlock, for example through
        // resetBlockSVG, restores it.
        this.collisionDelegate.theSVG.vectorGraphics = svg;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void disableAllBlocks()
    {
        // Only the main delegate object is switched off.
        this.collisionDelegate.gameObject.SetActive(false);
    }

    /// <summary>
    /// Used to determine if this BlockController supports a given type, including child collision type.
    /// </summary>
    public bool supportsType(BlockType theType)
    {
        // Compares against the delegate's own type, not blockType, so the two can give different
        // answers after forceBlockType.
        return this.collisionDelegate.blockType == theType;
    }

    public void uncaptureBalls(bool blockDestroyed, bool immediate)
    {
        if (capturedBalls.Count > 0)
        {
            // The ooze drop sound plays once per release, not once per ball.
            if (blockType == BlockType.blobGreen || blockType == BlockType.ooze)
            {
                SoundController.playSoundEvent("EVENT_Block_DropBall_ooze");
            }
            for (int i = 0; i < capturedBalls.Count; i++)
            {
                // Picks the delay: immediate uses 0, a destroyed block 0.01 to 0.1 seconds, and a
                // normal release 0.35 to 0.4 seconds together with the dropper animation.
                if (immediate)
                {
                    capturedBalls[i].uncapture(0f, this.blockType);
                }
                else if (blockDestroyed)
                {
                    capturedBalls[i].uncapture(MightyRandom.Range(0.01f, 0.1f), this.blockType);
                }
                else
                {
                    capturedBalls[i].uncapture(MightyRandom.Range(0.35f, 0.4f), this.blockType);
                    if (this.piffleDropper != null)
                    {
                        // On a normal release, the dropper animation starts once for each ball,
                        // and each run goes back to the idle animations when it finishes.
                        this.piffleDropper.goForward(() => { this.animateSolidBlockIdles(); });
                    }
                }
            }
        }
        // Cleared on every call, whether or not any balls were held.
        capturedBalls.Clear();
    }

    public void capturedAnBall(Physics2DBall theBall)
    {
        // Bomb balls are never captured.
        if (theBall.BallType == BallType.bomb)
            return;

        if (blockType == BlockType.blobGreen || blockType == BlockType.ooze)
        {
            SoundController.playSoundEvent("EVENT_Block_CaptureBall_ooze");
        }
        capturedBalls.Add(theBall);
        // The ball is parked at this block first, and only then is its launcher told, in that
        // order.
        theBall.captured(transform.position, this.blockType);
        theBall.theLauncher.ballWasCaptured(theBall);
    }

    public void randomizeBall(Physics2DBall theBall)
    {
        theBall.randomizeVelocityVector();
        theBall.startRandomizerEffect();
        // Marks the block as used, so blockWillAdvance makes it vanish on the next advance instead
        // of counting down starLife.
        this.blockEffectWasApplied = true;
        this.myBlockAnimator.animateRandomizerSpin();
    }

    public void ballDidPowerup(Physics2DBall theBall)
    {
        theBall.startPowerupEffect();
        // Sets the same used flag as randomizeBall, so a power-up block also vanishes on its next
        // advance.
        this.blockEffectWasApplied = true;
        this.myBlockAnimator.animatePowerUpHit();
    }

    private void uncaptureAllBalls(object note)
    {
        // The note's payload must be a bool, or this cast throws.
        bool immediate = (bool) note;
        uncaptureBalls(false, immediate);
    }

    public void blockWillAdvance(int direction = 1)
    {
        if (!this.blockIsSolid())
        {
            // A used randomizer or power-up block vanishes right away and skips the effect hiding
            // below.
            if (blockEffectWasApplied)
            {
                this.blockDidVanish();
                return;
            }
            else
            {
                // A negative direction adds life back. For example, a star with life 1 advancing
                // by 1 reaches 0 and vanishes.
                this.starLife -= direction;
                if (this.starLife <= 0)
                {
                    this.blockDidVanish();
                    return;
                }
                else if (this.blockType == BlockType.star ||
                         this.blockType == BlockType.gem)
                {
                    this.BroadcastMessage("setStarLife", this.starLife, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        // The passive effect is hidden while the block moves. blockDidAdvance shows it again.
        if (this.passiveBlockEffect != null)
        {
            this.passiveBlockEffect.SetActive(false);
        }
    }

    private void adjustSpinSpeed(bool increase)
    {
        // Fetches the spinners again if the cached array is missing or empty.
        if(mySpinners == null || mySpinners.Length < 1)  //somehow we loose it sometimes...
        {
            mySpinners = GetComponentsInChildren<BlockSpinner>();
        }
        // Only the first element is checked. A missing first spinner skips the speed change for
        // all of them.
        if (mySpinners[0] == null)
        {
            return;
        }
        for (int i = 0; i < mySpinners.Length; i++)
        {
            mySpinners[i].AdjustSpeed(increase);
        }
    }

    private void adjustBlockSliderSpeed(bool increase)
    {
        // The slider is found lazily here. pauseMovementAbilities can only reach it after this has
        // cached it.
        if (slider == null)
        {
            slider = GetComponentInChildren<BlockSlider>();
        }
        if (slider == null)
        {
            return;
        }
        slider.AdjustSpeed(increase);
    }

    public void blockDidAdvance(int direction = 1)
    {
        if (passiveBlockEffect != null)
        {
            passiveBlockEffect.SetActive(true);
        }
        // Ooze grows only when moving forward, with more than 1 hit point, and after at least one
        // ball launch since it was enabled.
        if (this.blockType == BlockType.ooze &&
            direction > 0 &&
            this.currentHitPoints > 1 &&
            this.ballLaunchesObserved > 0)
        {
            SingletonMono<PlaytimeOverseer>.instance.growOozeFrom(this);
        }
        // Forward advances speed up sliders and spinners, and any other direction slows them down.
        if (direction > 0)
        {
            if (blockType == BlockType.iceLeftRight || blockType == BlockType.iceRolling
                                                    || blockType == BlockType.boulderRolling) //iceRolling and boulderRolling do not have a slider but look for it
            {
                this.adjustBlockSliderSpeed(true);
            }
            if (blockType == BlockType.rotating)
            {
                this.adjustSpinSpeed(true);
            }
        }
        else
        {
            if (blockType == BlockType.iceLeftRight || blockType == BlockType.iceRolling || blockType == BlockType.boulderRolling)
            {
                this.adjustBlockSliderSpeed(false);
            }
            if (blockType == BlockType.rotating)
            {
                this.adjustSpinSpeed(false);
            }
        }
        if (this.blockType == BlockType.shelled)
        {
            // The cast gives null if the delegate isn't the shelled kind, and then the update is
            // skipped.
            ShelledCollisionDelegate shelledCD = this.collisionDelegate as ShelledCollisionDelegate;
            if (shelledCD != null)
            {
                shelledCD.updateCoveredState(this.layout.rowInPlayfield);
            }
        }
        // Sinkhole exits are updated only after at least one launch since the block was enabled.
        if (this.blockType == BlockType.sinkHole && this.ballLaunchesObserved > 0)
        {
            SingletonMono<PlaytimeOverseer>.instance.updateSinkholeExit(this);
        }
        // Every advance ends by choosing the idle animation for the new row.
        this.animateSolidBlockIdles();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void pauseMovementAbilities(bool pause)
    {
        // Does nothing until adjustBlockSliderSpeed has found and cached the slider.
        if (this.slider != null)
        {
            this.slider.pauseSliding(pause);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void BallsLaunchStarted()
    {
        ballLaunchesObserved++;
    }

    public void setTreasure(BlockTreasureType treasureType)
    {
        // The treasure can require a different block type. In that case the type is switched and
        // the secondary type is cleared.
        BlockType possibleReplacementType = treasure.setTreasure(treasureType);
        if (possibleReplacementType != BlockType.none)
        {
            changeBlockToType(possibleReplacementType);
            changeSecondaryType(BlockType.none);
        }
    }

    public void resetBlock()
    {
        // Restores a still, kinematic block with collisions on, undoing setToFall.
        this.enableCollider(true);
        this.resetCollider();
        // Only solid blocks have their animation reset here.
        if (this.blockIsSolid() == true)
        {
            this.resetAnimation();
        }
        this.transform.rotation = Quaternion.identity;
        this.wasDestroyedByExplosion = false;
        this.blockEffectWasApplied = false;
        this.blockIsDying = false;
        this.isStartingHPSet = false;
        // The -99 sentinel makes sure the next setHitPoints call is never skipped as an equal
        // value.
        this.currentHitPoints = -99;
        // A large value, so a non-solid block doesn't vanish before setStarLife gives it a real
        // life.
        this.starLife = 999;
        this.isCurrentlySpawning = false;
        this.isActivelyPolymorphing = false;
        if (passiveBlockEffect != null)
        {
            passiveBlockEffect.SetActive(true);
        }
        if (myCountLabel != null)
        {
            myCountLabel.gameObject.SetActive(false);
        }

        if (scaleOnDeathAnim != null)
        {
            this.scaleOnDeathAnim.stopAndMoveToFront();
        }

        // A polymorph effect still in progress is returned to its pool.
        if (polymorphTransformEffect != null)
        {
            polymorphTransformEffect.returnSelfToPool();
            polymorphTransformEffect = null;
        }
        // Puts the sprite back on the Default sorting layer.
        this.collisionDelegate.theSVG.sortingLayerName = "Default";
        // Deactivating the object triggers OnDisable, which hides the label, stops the loop sound
        // and removes the observers.
        this.gameObject.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void resetAnimation(float angle = 0f)
    {
        // Lazy lookup. Blocks without an animator skip the reset.
        if (myBlockAnimator == null)
        {
            myBlockAnimator = GetComponent<BlockAnimator>();
        }
        if (myBlockAnimator != null)
        {
            myBlockAnimator.reset(angle);
        }
    }

    private void resetCollider()
    {
        if (myRigidBody == null)
        {
            myRigidBody = GetComponent<Rigidbody2D>();
        }
        // The Rigidbody2D is assumed to be on this object; resetCollider fetches it lazily like
        // setToFall does.
        myRigidBody.bodyType = RigidbodyType2D.Kinematic;
        this.myRigidBody.gravityScale = 0f;
        this.collisionDelegate.ignoreCollisions = false;
    }

    public void enableCollider(bool enabled)
    {
        if (myCollider == null)
        {
            // Caches the first Collider2D found on this object or its children. The layer methods
            // below use the same one.
            myCollider = GetComponentInChildren<Collider2D>();
        }
        myCollider.enabled = enabled;
    }

    public void setColliderLayer(int layer)
    {
        if (myCollider == null)
        {
            myCollider = this.GetComponentInChildren<Collider2D>();
        }
        // Remembers the current layer. Two calls without a revert in between overwrite it with the
        // temporary layer.
        this.oldLayer = myCollider.gameObject.layer;
        this.myCollider.gameObject.layer = layer;
    }

    public void revertColliderLayer()
    {
        if (myCollider == null)
        {
            myCollider = this.GetComponentInChildren<Collider2D>();
        }
        this.myCollider.gameObject.layer = this.oldLayer;
    }

    public void setToFall()
    {
        if (myRigidBody == null)
        {
            myRigidBody = GetComponent<Rigidbody2D>();
        }
        // Turns on physics gravity and tells the delegate to ignore collisions, so a falling block
        // doesn't react to balls.
        myRigidBody.bodyType = RigidbodyType2D.Dynamic;
        this.myRigidBody.gravityScale = 1f;
        if (passiveBlockEffect != null)
        {
            passiveBlockEffect.SetActive(false);
        }
        this.collisionDelegate.ignoreCollisions = true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool unbreakable()
    {
        // Lock blocks count as unbreakable too. unlockBlock is the only way shown to clear one.
        return (this.blockType == BlockType.unbreakable || this.blockType == BlockType.lockBlock);
    }

    public void generateLabel()
    {
        // Unbreakable and non-solid blocks get no count label.
        if (this.unbreakable())
        {
            return;
        }

        if (!this.shouldDisplayCountLabel())
        {
            return;
        }

        if (myCountLabel == null)
        {
            // Borrowed once; later calls reuse the same label.
            myCountLabel = BlockNumberParent.nextBlockCountLabel();
        }
        // Always true at this point, because the check above already returned otherwise.
        myCountLabel.gameObject.SetActive(this.shouldDisplayCountLabel());
        myCountLabel.reset();
        this.updateDisplay();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void showDisplayCountLabelIfRelevant(bool doShow)
    {
        if (myCountLabel != null)
        {
            // The label shows only when the caller asks for it and the block is solid.
            myCountLabel.gameObject.SetActive(doShow && this.shouldDisplayCountLabel());
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool shouldDisplayCountLabel()
    {
        return blockIsSolid();
    }

    private void updateDisplay()
    {
        if (this.unbreakable())
        {
            return;
        }

        if (!this.shouldDisplayCountLabel())
        {
            return;
        }

        if (myCountLabel == null)
        {
            return;
        }

        myCountLabel.setNumber(this.currentHitPoints);
        // Moves the label to the block's x and y but keeps the label's own z, so its draw depth
        // stays the same.
        myCountLabel.transform.position = new Vector3(this.transform.position.x,
                                                    this.transform.position.y,
                                                    myCountLabel.transform.position.z);
    }

    /// <summary>
    /// Tracks the block every frame after movement, so the label follows sliding or falling blocks.
    /// </summary>
    void LateUpdate() //this gets called last in the game cycle!
    {
        if (this.unbreakable())
        {
            return;
        }

        if (!this.shouldDisplayCountLabel())
        {
            return;
        }

        if (myCountLabel == null)
        {
            return;
        }

        myCountLabel.transform.position = new Vector3(this.transform.position.x,
                                                    this.transform.position.y,
                                                    myCountLabel.transform.position.z);
    }

    public void dropLoot()
    {
        // Bomb and pineapple types replace any earlier treasure just before the drop.
        if (this.blockType == BlockType.bombSquare)
        {
            treasure.setTreasure(BlockTreasureType.exploding_box);
        }
        if (this.blockType == BlockType.bombHorizontal)
        {
            treasure.setTreasure(BlockTreasureType.exploding_row);
        }
        if (this.blockType == BlockType.bombVertical)
        {
            treasure.setTreasure(BlockTreasureType.exploding_column);
        }
        if (this.blockType == BlockType.pineapple)
        {
            treasure.setTreasure(BlockTreasureType.pineapple);
        }
        treasure.dropLoot();
    }

    public void unlockBlock()
    {
        // Other block types ignore the request, which lets keyblockWasDestroyed call it on every
        // block in the row.
        if (this.blockType != BlockType.lockBlock)
            return;
        playDestroyedEffect();
        SoundController.playSoundEvent(string.Format("EVENT_Block_Destroyed_{0}", this.blockTypeString));
        // The block is reset before the level builder replaces it with a plain square that has no
        // treasure.
        resetBlock();
        SingletonMono<PlaytimeOverseer>.instance.levelBuilder.replaceBlock(this, BlockType.square, BlockTreasureType.none);
    }

    public static BlockController findBlockController(GameObject baseObject)
    {
        // The search starts at the parent, so a BlockController on baseObject itself is never
        // returned. It returns null if no ancestor has one.
        for (Transform t = baseObject.transform.parent; t != null; t = t.parent)
        {
            BlockController result = t.GetComponent<BlockController>();
            if(result != null)
            {
                return result;
            }
        }
        return null;
    }

    private void keyblockWasDestroyed()
    {
        int myRow = layout.rowInPlayfield;
        int columnCount = SingletonMono<PlaytimeOverseer>.instance.columnCount;
        // Scans offsets from -l to l. For example, columnCount 7 gives l = 3 and offsets -3 to 3,
        // seven positions in the key block's row.
        int l = columnCount / 2;

        ProceduralLevelFactory levelBuilder = SingletonMono<PlaytimeOverseer>.instance.levelBuilder;
        for (int i = -l; i <= l; i++)
        {
            BlockLayout lockBlock = levelBuilder.blockAtPositionUsingStoredValues(i, myRow);
            if (lockBlock != null)
            {
                // Every block found in the row is asked to unlock, and only lock blocks respond.
                lockBlock.controller.unlockBlock();
            }
        }
    }

    public void blockDidVanish()
    {
        // The vanish path uses a dissipate particle and calls the overseer's blockDidVanish, not
        // blockWasDestroyed, and it drops no loot here.
        SingletonMono<ParticleController>.instance.playParticleEventAtSource("MODIFIER_dissapate", this.transform);
        SoundController.playSoundEvent(string.Format("EVENT_Block_Destroyed_{0}", this.blockTypeString));
        SingletonMono<PlaytimeOverseer>.instance.blockDidVanish(this);
    }

    private void prepForDestruction()
    {
        if (this.scaleOnDeathAnim != null)
        {
            // Set before the animation starts so childCollision ignores further hits during it.
            blockIsDying = true;
            // Jelly keeps its collider during the death animation; every other type stops
            // colliding at once.
            if (this.blockType != BlockType.jelly)
            {
                this.enableCollider(false);
            }
            this.scaleOnDeathAnim.goForward(
                () =>
                {
                    // Destruction finishes only when the shrink animation completes.
                    this.blockWasDestroyed();
                }
            );
        }
        else
        {
            // Without a death animation, destruction happens at once and a warning is logged.
            this.blockWasDestroyed();
            MDebug.LogOrange("[BlockController] Block is missing scale on death animation: " + gameObject.name);
        }
    }

    private void blockWasDestroyed()
    {
        this.enableCollider(false);
        if (this.blockType == BlockType.keyBlock)
        {
            keyblockWasDestroyed();
        }
        // Held balls are released with the short delay used for destroyed blocks.
        if (capturedBalls.Count > 0)
        {
            uncaptureBalls(true, false);
        }

        playDestroyedEffect();
        SoundController.playSoundEvent(string.Format("EVENT_Block_Destroyed_{0}", this.blockTypeString));
        // The reset deactivates the block before the overseer is told about the destruction.
        this.resetBlock();
        this.collisionDelegate.resetBlock();
        SingletonMono<PlaytimeOverseer>.instance.blockWasDestroyed(this);
    }

    public void playDestroyedEffect()
    {
        // Explosions already played their own particle, so the death effect is skipped.
        if (wasDestroyedByExplosion)
            return;

        if (!string.IsNullOrEmpty(this.destroyedEffectName))
        {
            SingletonMono<ParticleController>.instance.playParticleEventAtSource(this.destroyedEffectName, this.transform);
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void delayedBombDamage()
    {
        // A 0.075 second delay, then bombDamage without the thrown-bomb flag, so no splash spreads
        // to neighbors.
        AnimationHelper.playAfterDelay(this, 0.075f, () =>
        {
            this.bombDamage(false, "BLOCK_bomb_explosion_secondary");
        });
    }

    public void knockBlockDamage()
    {
        if (this.unbreakable())
        {
            return;
        }
        // A random delay of up to 0.25 seconds spreads out a group of knock hits.
        float randomDelay = MightyRandom.Range(0f, 0.25f);
        AnimationHelper.playAfterDelay(this, randomDelay, () => {
            ShakeParams shake = new ShakeParams(1f, 0.75f);
            NotificationServer.instance.postNotification("ShakeShake", shake);
            SingletonMono<ParticleController>.instance.playParticleEventAtSource("BLOCK_knockBlock_secondary",
                                                                           this.transform);
            wasDestroyedByExplosion = true;
            // Deals the current hit points as damage; any damage multiplier makes it larger, so
            // the block is destroyed.
            damage(this.currentHitPoints);
        });

        // Bomb types count toward the chain as soon as the call is made, before their delayed
        // damage runs.
        if (this.blockType == BlockType.bombSquare ||
            this.blockType == BlockType.bombHorizontal ||
            this.blockType == BlockType.bombVertical)
        {
            SingletonMono<PlaytimeOverseer>.instance.chainExplosionsThisTurn++;
        }
    }

    public void bombDamage(bool isDamageFromThrownBomb = false, string explosionKey = "BLOCK_bomb_explosion_secondary")
    {
        if (this.unbreakable())
        {
            return;
        }
        // Non-solid blocks are immune to bombs, which knockBlockDamage doesn't check.
        if (!blockIsSolid())
        {
            return;
        }
        float randomDelay = MightyRandom.Range(0f, 0.25f);
        AnimationHelper.playAfterDelay(this, randomDelay, () =>
        {
            ShakeParams shake = new ShakeParams(1f, 0.75f);
            NotificationServer.instance.postNotification("ShakeShake", shake);
            SingletonMono<ParticleController>.instance.playParticleEventAtSource(explosionKey, this.transform);
            wasDestroyedByExplosion = true;
            // Uses the hit points at the moment the delay fires, so the block is destroyed even if
            // it was healed meanwhile.
            damage(this.currentHitPoints);

            //Add effect to adjacent blocks
            if (isDamageFromThrownBomb)
            {
                int liveColumn = this.layout.liveColumn;
                int rowInPlayfield = this.layout.rowInPlayfield;
                List<BlockLayout> splashedBlocks = SingletonMono<PlaytimeOverseer>.instance.levelBuilder.findBlocksAroundPosition(liveColumn, rowInPlayfield);
                for (int i = 0; i < splashedBlocks.Count; i++)
                {
                    splashedBlocks[i].controller.bombSplashDamage();
                }
            }   
        });

        if (this.blockType == BlockType.bombSquare ||
            this.blockType == BlockType.bombHorizontal ||
            this.blockType == BlockType.bombVertical)
        {
            SingletonMono<PlaytimeOverseer>.instance.chainExplosionsThisTurn++;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool canTakeDamage()
    {
        return (this.blockIsSolid());
    }

    public void damage(int amount)
    {
        if(unbreakable())
        {
            return;
        }
        // A positive multiplier scales the damage. For example, 3 damage with a multiplier of 2
        // becomes 6.
        if (SingletonMono<PlaytimeOverseer>.instance.damageMultiplierThisTurn > 0)
        {
            amount *= SingletonMono<PlaytimeOverseer>.instance.damageMultiplierThisTurn;
        }
        // The floating damage number shows only for solid blocks.
        if (canTakeDamage())
        {
            //show damage up
            BlockDamageUI damageUi = BlockNumberParent.nextBlockDamageUI();
            damageUi.transform.position = new Vector3(this.transform.position.x,
                                                    this.transform.position.y,
                                                    damageUi.transform.position.z);
            damageUi.show(amount);
            //correctly sort it - hopefully above things?
            damageUi.transform.SetAsLastSibling();
        }
        // No floor here, unlike setHitPoints, so hit points can go negative.
        currentHitPoints -= amount;
        updateDisplay();
        if(currentHitPoints <= 0)
        {
            // Passing null tells the overseer the block was destroyed. The hit amount is reported
            // either way.
            SingletonMono<PlaytimeOverseer>.instance.blockWasHit(amount, null); //null means block was destroyed
        }
        else
        {
            SingletonMono<PlaytimeOverseer>.instance.blockWasHit(amount, this);
        }
        // Observers get the hit note before destruction starts below.
        NotificationServer.instance.postNotification("BlockWasHit", this);

        if (currentHitPoints <= 0)
        {
            this.prepForDestruction();
        }
    }

    private void childCollision(Physics2DBall theBall, bool shouldTakeBallDamage, bool shouldTakeBombDamage)
    {
        // A block that is already dying ignores contacts.
        if (blockIsDying)
            return;

        // Pickup types take exactly 1 damage and skip every ball effect, even when the ball is
        // null.
        if (this.blockType == BlockType.star ||
            this.blockType == BlockType.gem ||
            this.blockType == BlockType.ballCrate ||
            this.blockType == BlockType.giftCrate ||
            this.blockType == BlockType.goldBallCrate
            )
        {
            damage(1);
            return;
        }
        // Every other type needs a ball to react.
        if (theBall == null)
            return;

        bool didPowerupBlock = false;
        bool playedFxSound = false;
        // Bomb balls do no direct damage. They explode through the bomb thrower only if the
        // delegate allows it.
        if (theBall.BallType == BallType.bomb) { 
            if (shouldTakeBombDamage)
            {
                SingletonMono<PlaytimeOverseer>.instance.characterBombThrower.explodeBombBall(theBall, this.transform);
                playedFxSound = true;
            }
        }
        else
        {
            if (shouldTakeBallDamage)
            {
                damage(theBall.damageAmount());
                playedFxSound = true;
            }

            // A ball with any power-up marks the hit for the power-up hit animation.
            if (theBall.powerup > 0)
            {
                didPowerupBlock = true;
            }
            SoundController.playSoundEvent("EVENT_Ball_Hit_Block_" + theBall.BallTypeString);
            // An extra sound plays for accelerated balls on top of the ball-type sound.
            if (theBall.hasAccelerated())
            {
                SoundController.playSoundEvent("EVENT_Ball_Hit_Block_Accelerated");
            }
        }
        // The block sound and the bounce counts apply to every non-pickup contact, even when no
        // damage was dealt.
        SoundController.playSoundEvent(string.Format("EVENT_Block_Hit_{0}", this.blockTypeString));
        SingletonMono<PlaytimeOverseer>.instance.incrementBallBounceCount(1);
        theBall.bounceCount++;

        // Hit animations are skipped while a polymorph is running.
        if (this.myBlockAnimator != null && canRunHitAnimations())
        {
            this.myBlockAnimator.blockWasHit(playedFxSound, didPowerupBlock, theBall.BallType == BallType.super);
        }
    }

    private bool canRunHitAnimations()
    {
        // An active polymorph blocks hit animations; nothing else does.
        if (this.isActivelyPolymorphing)
            return false;
        return true;
    }

    /// <summary>
    /// Keys are all lowercase and the dictionary uses the default case-sensitive comparer, so
    /// "Square" isn't found.
    /// </summary>
    private static readonly Dictionary<string, BlockType> blockTypeMap = new Dictionary<string, BlockType>
    {
       {"none",BlockType.none},
       {"square",BlockType.square},
       {"edge",BlockType.edge},
       {"angle",BlockType.angle},
       {"angleedge",BlockType.angleEdge},
       {"boulder",BlockType.boulder},
       {"anglesmall",BlockType.angleSmall},
       {"diamond",BlockType.diamond},
       {"rotating",BlockType.rotating},
       {"squarehard",BlockType.squareHard},
       {"squareveryhard",BlockType.squareVeryHard},
       {"giftcrate",BlockType.giftCrate},
       {"ballcrate",BlockType.ballCrate},
       {"bombsquare",BlockType.bombSquare},
       {"bombhorizontal",BlockType.bombHorizontal},
       {"bombvertical",BlockType.bombVertical},
       {"raredropcrate",BlockType.rareDropCrate},
       {"iceleftright",BlockType.iceLeftRight},
       {"blobgreen",BlockType.blobGreen},
       {"sand",BlockType.sand},
       {"unbreakable",BlockType.unbreakable},
       {"lockblock",BlockType.lockBlock},
       {"keyblock",BlockType.keyBlock},
       {"boulderrolling",BlockType.boulderRolling},
       {"icerolling",BlockType.iceRolling},
       {"star",BlockType.star},
       {"gem",BlockType.gem},
       {"randomizer",BlockType.randomizer},
       {"plusonepowerup",BlockType.plusOnePowerup},
       {"pineapple",BlockType.pineapple},
       {"ooze",BlockType.ooze},
       {"scatter",BlockType.scatter},
       {"scatterpiece",BlockType.scatterPiece},
       {"pinata",BlockType.pinata},
       {"armouredsquareoneside", BlockType.armouredSquareOneSide},
       {"armouredsquaretwosides", BlockType.armouredSquareTwoSides},
       {"armouredangle", BlockType.armouredAngle},
       {"polymorph", BlockType.polymorph},
       {"goldballcrate", BlockType.goldBallCrate},
       {"jelly", BlockType.jelly},
       {"direction", BlockType.direction},
       {"knock", BlockType.knock},
       {"painting", BlockType.painting},
       {"anchor", BlockType.anchor},
       {"shelled", BlockType.shelled},
       {"sinkhole", BlockType.sinkHole},
       {"sinkholeexit", BlockType.sinkHoleExit}
    };
    public static BlockType fastParseBlockType(string raw, BlockType defaultType, bool throwErrorOnFail = true)
    {
        // A single dictionary lookup per parse.
        if (blockTypeMap.TryGetValue(raw, out BlockType result))
        {
            return result;
        }
        else if (throwErrorOnFail)
        {
            // Despite the parameter name, nothing is thrown: it only logs and then returns the
            // default type.
            MDebug.LogError(string.Format("[BlockController] fastParseBlockType failed to parse the raw string '{0}'", raw));
        }
        return defaultType;
    }

    /// <summary>
    /// Types that slide or roll across the row.
    /// </summary>
    public static bool isMovingBlock(BlockType theType)
    {
        switch (theType)
        {
            case BlockType.iceLeftRight:
            case BlockType.boulderRolling:
            case BlockType.iceRolling:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Unbreakable counts as armor here along with the three armoured shapes.
    /// </summary>
    public static bool isArmorBlock(BlockType theType)
    {
        switch (theType)
        {
            case BlockType.armouredAngle:
            case BlockType.armouredSquareOneSide:
            case BlockType.armouredSquareTwoSides:
            case BlockType.unbreakable:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// The three bomb shapes; every other type returns false.
    /// </summary>
    public static bool isBoomBlock(BlockType theType)
    {
        switch (theType)
        {
            case BlockType.bombHorizontal:
            case BlockType.bombSquare:
            case BlockType.bombVertical:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Bombs are red, gift crates grey and ball crates yellow; every other type is white.
    /// </summary>
    public static Color colorForBlock(BlockType theType)
    {
        switch (theType)
        {
            case BlockType.bombSquare:
                return Color.red;
            case BlockType.bombHorizontal:
                return Color.red;
            case BlockType.bombVertical:
                return Color.red;
            case BlockType.giftCrate:
                return Color.grey;
            case BlockType.ballCrate:
                return Color.yellow;
            default:
                return Color.white;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool blockIsSolid() => blockTypeIsSolid(this.blockType);

    /// <summary>
    /// Solid is the default. Only the listed pickup, crate, direction and sinkhole types are
    /// non-solid; they skip count labels, bomb damage and idle animations.
    /// </summary>
    public static bool blockTypeIsSolid(BlockType blockType)
    {
        switch (blockType)
        {
            case BlockType.star:
            case BlockType.gem:
            case BlockType.randomizer:
            case BlockType.plusOnePowerup:
            case BlockType.giftCrate:
            case BlockType.ballCrate:
            case BlockType.goldBallCrate:
            case BlockType.direction:
            case BlockType.sinkHole:
            case BlockType.sinkHoleExit:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Only these three main types can carry a secondary type.
    /// </summary>
    public static bool blockTypeCanHaveSecondaryBlock(BlockType blockType)
    {
        switch (blockType)
        {
            case BlockType.polymorph:
            case BlockType.knock:
            case BlockType.jelly:
                return true;
            default:
                return false;
        }
    }

    public static bool isAllowedSecondarySetup(BlockMeta blockConfiguration)
    {
        // Reads both types from the meta and checks them with the overload below.
        return isAllowedSecondarySetup(blockConfiguration.blockType, blockConfiguration.blockTypeSecondary);
    }

    /// <summary>
    /// Any main type other than polymorph, knock or jelly gives false. For example, knock with
    /// polymorph gives false, and jelly with knock gives true.
    /// </summary>
    public static bool isAllowedSecondarySetup(BlockType mainBlockType, BlockType secondaryBlockTypeCandidate)
    {
        //The secondary type also has restrictions on it
        if (mainBlockType == BlockType.polymorph)
        {
            return blockTypeIsAllowedForPolymorph(secondaryBlockTypeCandidate);
        }
        if (mainBlockType == BlockType.knock)
        {
            return blockTypeIsAllowedForKnockBlocks(secondaryBlockTypeCandidate);
        }
        if (mainBlockType == BlockType.jelly)
        {
            return blockTypeIsAllowedForJelly(secondaryBlockTypeCandidate);
        }

        return false;
    }

    public static bool blockTypeIsAllowedForJelly(BlockType blockType)
    {
        switch (blockType)
        {
            // Jelly accepts every secondary type except another jelly.
            case BlockType.jelly:
                return false;
            default:
                return true;
        }
    }

    public static bool blockTypeIsAllowedForPolymorph(BlockType blockType)
    {
        switch (blockType)
        {
            // Polymorph turns away other special types and the randomizer and power-up pickups.
            case BlockType.polymorph:
            case BlockType.jelly:
            case BlockType.direction:
            case BlockType.knock:
            case BlockType.painting:
            case BlockType.randomizer:
            case BlockType.plusOnePowerup:
                return false;
            default:
                return true;
        }
    }

    public static bool blockTypeIsAllowedForKnockBlocks(BlockType blockType)
    {
        switch(blockType)
        {
            // Knock turns away direction, knock and polymorph as secondaries.
            case BlockType.direction:
            case BlockType.knock:
            case BlockType.polymorph:
                return false;
            default:
                return true;
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Color[] myCurrentBlockColors() => this.blockColors;

    private void animateFreezeMove()
    {
        // Non-solid blocks don't play the freeze animation.
        if (!blockIsSolid())
            return;
        if (myBlockAnimator != null)
        {
            myBlockAnimator.animateFreezeMove();
        }
    }

    public void animateSolidBlockIdles()
    {
        if (blockIsSolid())
        {
            if (this.myBlockAnimator == null)
                return;

            // The animator is enabled and set back to Block_Reset before the idle animation for
            // the row is chosen.
            this.myBlockAnimator.blockAnimator.enabled = true;
            this.myBlockAnimator.blockAnimator.Play("Block_Reset");

            // Uses the row to pick the animation. With rowsInPlayfield 8, rows 8 and above play
            // the last-row animation, row 7 plays the second-last-row animation, and other rows
            // idle.
            if (this.layout.rowInPlayfield > SingletonMono<PlaytimeOverseer>.instance.rowsInPlayfield - 1)
            {
                this.myBlockAnimator.animateLastRowBlock();
            }
            else if (this.layout.rowInPlayfield > SingletonMono<PlaytimeOverseer>.instance.rowsInPlayfield - 2)
            {
                this.myBlockAnimator.animateSecondLastRowBlock();
            }
            else
            {
                this.myBlockAnimator.animateIdle();
            }
        }
    }

    public void polymorphBlockEffect()
    {
        // Hit animations stay off until finishPolymorphBlockEffect clears this flag.
        this.isActivelyPolymorphing = true;
        // Only an active previous effect is returned to its pool. An inactive one is just replaced
        // by the new effect below.
        if (this.polymorphTransformEffect != null && this.polymorphTransformEffect.gameObject.activeSelf)
        {
            this.polymorphTransformEffect.returnSelfToPool();
            this.polymorphTransformEffect = null;
        }
        if (myBlockAnimator != null)
        {
            myBlockAnimator.animatePolymorph();
        }
        else
        {
            MDebug.LogError(string.Format("[BlockController] Attempted to trigger polymorph effect on block [{0}] when it had no block animator assigned!", this.name));
        }

        // A pooled effect is parented to this block, centered on it and restarted.
        GameObject polymorphTransformEffectObject = SingletonMono<ObjectFactory>.instance.pooledObject("PolymorphTransformEffect");
        polymorphTransformEffectObject.transform.parent = this.transform;
        this.polymorphTransformEffect = polymorphTransformEffectObject.GetComponent<PoolableObject>();
        SimpleAnimator polymorphTransformEffectAnimator = this.polymorphTransformEffect.GetComponentInChildren<SimpleAnimator>();
        this.polymorphTransformEffect.transform.localPosition = Vector3.zero;
        polymorphTransformEffectAnimator.restartAnimation();
    }

    public void finishPolymorphBlockEffect()
    {
        // The block's sprite is restored before the effect plays in reverse.
        resetBlockSVG();
        if (this.polymorphTransformEffect != null)
        {
            SimpleAnimator polymorphTransformEffectAnimator = this.polymorphTransformEffect.GetComponentInChildren<SimpleAnimator>();
            // The effect goes back to its pool, and the polymorph flag is cleared only when the
            // reverse animation finishes.
            polymorphTransformEffectAnimator.goReverse(() =>
            {
                this.polymorphTransformEffect.returnSelfToPool();
                this.polymorphTransformEffect = null;
                this.isActivelyPolymorphing = false;
            });
        }
        else
        {
            // With no effect to reverse, the flag is cleared at once.
            this.isActivelyPolymorphing = false;
        }
    }

    public void addNewBlockEffect()
    {
        if (myBlockAnimator != null)
        {
            myBlockAnimator.animateAddNewBlock();
        }
        else
        {
            MDebug.LogError(string.Format("[BlockController] Attempted to trigger add new block effect on block [{0}] when it had no block animator assigned!", this.name));
        }
    }

    private void resetBlockSVG()
    {
        // Restores the delegate's sprite, and ball crates have their icon refreshed after the
        // reset.
        this.collisionDelegate.resetBlock();
        if (this.blockType == BlockType.ballCrate)
        {
            SingletonMono<CraftingController>.instance.updatePiffleCrateIcon(this);
        }
    }
}

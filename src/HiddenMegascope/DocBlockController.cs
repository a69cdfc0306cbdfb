/*
 * Runs a character that periodically flies across the level between throws and changes the board:
 * it heals solid blocks, transforms them into other block types, or fills empty cells with new
 * blocks, and when no effect applies it shows a sad animation and leaves. PrepareVisits reads the
 * level's settings and starts the throw countdown, and tryVisit is called once per throw to count
 * down, warn one throw ahead and start a visit when the count runs out. A visit is a chain of
 * timed callbacks: setSceneForDocBlock shakes and darkens the screen, flyIntoLevel moves in and
 * triggers the chosen effect, the effect calls flyAcrossLevel, and flyOut runs the caller's
 * completion action and cleanup. IsVisitingLevel is given to DragInput through a stop-drag-enable
 * check registered in Start.
 */
using UnityEngine;
using System.Linq;
using System;
using System.Collections.Generic;

public sealed class DocBlockController : SingletonMono<DocBlockController>
{
    /// <summary>
    /// Pool keys passed to ObjectFactory.pooledObject in fireEffectProjectile; the transform shot
    /// uses the second key.
    /// </summary>
    private const string AddEffectProjectileKey = "DocBlockAddBlockBullet";
    private const string TransformEffectProjectileKey = "DocBlockPolymorphBullet";
    /// <summary>
    /// Subtracting 90 degrees from the atan2 angle turns the gun so that its local up axis, rather
    /// than its right axis, points at the target.
    /// </summary>
    private const float GunRotationOffset = 90f;

    [Header("Doc Block Levels")]
    public GameObject docLevelParent;
    public Transform movementParent;
    public SimpleAnimator sadAnimator;

    public DocBlockWarning visitWarning;
    public DocBlockEndOfLevel endOfLevelAnimation;

    [Header("Doc Fly Through - Body Parts")]
    public Transform docPivotTransform;
    public GameObject normalArmsParent;
    public GameObject sadArmsParent;
    public GameObject attackArmsParent;
    public SVGImporter.SVGRenderer bodyRenderer;
    public SVGImporter.SVGAsset bodyAsset;
    public SVGImporter.SVGRenderer headRenderer;
    public SVGImporter.SVGAsset headAsset;
    public Transform gunTransform;

    [Header("Doc Fly Through - Positions")]
    public Transform flyInPoint;
    public Transform attackStartPoint;
    public Transform attackEndPoint;
    public Transform flyOutPoint;

    [Header("Doc Fly Through - Timing")]
    public AnimationCurve flyInCurve;
    public AnimationCurve flyAcrossCurve;
    public AnimationCurve flyOutCurve;
    public AnimationCurve rotateArmCurve;
    public float flyInTime;
    public float flyOutTime;

    [Header("Doc Fly Through - Timers")]
    public float screenshakeTime = 0.5f;
    public float holdBeforeGameplayEffect = 1.25f;
    public float pauseBeforeFlyingOut = 0.5f;
    public float healingEffectDuration = 1.5f;
    public float transformationEffectOffset = 0.5f;
    public float addBlockEffectOffset = 0.3f;

    [Header("Doc Fly Through - Attack Animations")]
    public SimpleAnimator setUpAttackAnimator;
    public SimpleAnimator fireAnimation;
    public SimpleAnimator healAnimation;

    [Header("Doc Fly Through - Misc")]
    public Transform fireTransform;
    public ParticleSystem addGunMuzzleFlash;
    public ParticleSystem healGunMuzzleFlash;
    public ParticleSystem healingSpray;

    private LevelMeta levelMeta;
    private DocBlockMeta docBlockMeta;
    /// <summary>
    /// Set when a visit starts and cleared by cleanup at the end of flyOut; each tryVisit call also
    /// clears it first.
    /// </summary>
    public bool IsVisitingLevel { get; private set; }
    /// <summary>
    /// Throws remaining before the next visit; tryVisit starts a visit when this is zero or below.
    /// </summary>
    private int turnsLeftUntilVisit;
    /// <summary>
    /// The gun's resting rotation, restored by flyOut and cleanup after aiming shots.
    /// </summary>
    private Quaternion gunLocalRotation;
    /// <summary>
    /// Stored on every tryVisit call, but invoked only at the end of flyOut, and cleanup then sets
    /// it back to null.
    /// </summary>
    private Action onVisitCompletion;

    private void Start()
    {
        // Must run before cleanup, which writes gunLocalRotation back onto the gun; otherwise the
        // gun would receive the field's default value.
        gunLocalRotation = gunTransform.localRotation;
        // isFirstCall skips reversing the bottom bar, which has not been raised yet.
        cleanup(isFirstCall: true);
        DragInput.addStopDragEnableFunction(isDocBlockStoppingDragInputEnable);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        DragInput.removeStopDragEnableFunction(isDocBlockStoppingDragInputEnable);
    }

    public void PrepareVisits(LevelMeta theLevel)
    {
        levelMeta = theLevel;
        docBlockMeta = levelMeta.docBlockMeta;
        // Removing the observer before possibly adding it stops a second PrepareVisits call from
        // registering twice, and stops an old registration from lingering when the new level has
        // visits disabled.
        NotificationServer.instance.removeObserver(gameObject, "LevelDidContinue");

        if (docBlockMeta != null && docBlockMeta.IsEnabled)
        {
            resetTurnsUntilDocVisits();
            // When the level continues, the countdown restarts from a fresh value.
            NotificationServer.instance.addObserver(gameObject, "LevelDidContinue", new Action(resetTurnsUntilDocVisits));
        }
    }

    /// <summary>
    /// Returns true only when a visit starts. Example: if getTurnsUntilNextVisit gives 3, calls see
    /// 3 (to 2), 2 (to 1), 1 (warning shown, to 0), and the fourth call visits and resets the
    /// count. Nothing happens when visits are disabled or the level has no settings.
    /// </summary>
    public bool tryVisit(bool hasSolidBlocksOnScreen, Action actionOnCompletion)
    {
        IsVisitingLevel = false;
        onVisitCompletion = actionOnCompletion;

        if (docBlockMeta != null && docBlockMeta.IsEnabled)
        {
			if (turnsLeftUntilVisit <= 0)
			{
                IsVisitingLevel = true;
                var effect = docBlockMeta.getNextEffect();

                // Healing and transformation need solid blocks on screen, but adding blocks does
                // not. Any other case passes a null effect, which makes flyIntoLevel play the sad
                // fly-through. getNextEffect is called on every visit, even when its effect is
                // then skipped.
                if (effect == DocBlockEffect.healing && hasSolidBlocksOnScreen)
                {
                    setSceneForDocBlock(healBlocksEffect);
                }
                else if (effect == DocBlockEffect.blockTransformation && hasSolidBlocksOnScreen)
                {
                    setSceneForDocBlock(transformationEffect);
                }
                else if (effect == DocBlockEffect.addBlocks)
                {
                    setSceneForDocBlock(addBlocksEffect);
                }
                else 
                {
                    setSceneForDocBlock(gameplayEffect: null);
                }

                // The countdown restarts when the visit begins, not when it ends.
                resetTurnsUntilDocVisits();
            }
			else
			{
                if (isVisitingNextThrow())
                {
                    visitWarning.showWarning();
                }

                turnsLeftUntilVisit--;
			}
        }

        return IsVisitingLevel;
    }

    public bool isVisitingNextThrow()
    {
        bool isNextThrow = false;

        if (docBlockMeta != null && docBlockMeta.IsEnabled)
        {
            // Exactly 1 means tryVisit shows the warning on the call that takes the count to 0,
            // one call before the visit.
            isNextThrow = turnsLeftUntilVisit == 1;
        }

        return isNextThrow;
    }

    private void resetTurnsUntilDocVisits()
    {
        // Callers reach this only after checking that docBlockMeta is not null.
        turnsLeftUntilVisit = docBlockMeta.getTurnsUntilNextVisit();
    }

    private void healBlocksEffect()
    {
        var activeBlocks = SingletonMono<PlaytimeOverseer>.instance.levelBuilder.allActiveSolidBlocks();
        int numToHeal = docBlockMeta.getNumberOfBlocksToHeal(activeBlocks.Count);

        var lootTable = new LootDropTable();

        healAnimation.goForward();
        SoundController.playSoundEvent("EVENT_Doc_Attack_Spray");
        var healingSprayMain = healingSpray.main;
        healingSprayMain.duration = healingEffectDuration;
        healingSpray.Play(true);
        healGunMuzzleFlash.Play(true);

        // Blocks of the preferred type get weight 500 and all others 100, so on each draw a
        // preferred block is five times as likely as any one other block.
        for (int iBlock = 0; iBlock < activeBlocks.Count; iBlock++)
        {
            var blockLayout = activeBlocks[iBlock];
            int weight = (blockLayout.controller.blockType == docBlockMeta.preferredBlock ? 500 : 100);
            // The key is the block's list index as text, which is parsed back into an index after
            // each draw.
            lootTable.addEntry(iBlock.ToString(), weight);
        }

        for (int i = 0; i < numToHeal; i++)
        {
            string entryKey = lootTable.dropLootFromBag();
            int indexToHeal = MathfExtensions.parseInt(entryKey);

            // Indexes outside the list are skipped without healing anything.
            if (indexToHeal < activeBlocks.Count)
            {
                // Staggers the heals across the effect: with numToHeal 4, the delays are 0, 0.25,
                // 0.5 and 0.75. When numToHeal is 0 the loop never runs, so no division takes
                // place.
                float blockDelayTime = (float)i / (float)numToHeal;
                var blockLayout = activeBlocks[indexToHeal];
                blockLayout.controller.healBlock(docBlockMeta, blockDelayTime, healingEffectDuration);
            }

            // The loop ends early once the table reports no entries.
            if (lootTable.Count == 0)
            {
                break;
            }
        }

        // The flight across lasts as long as the healing spray, whose duration was set above.
        flyAcrossLevel(healingEffectDuration);
    }

    private void transformationEffect()
    {
        var candidates = determineCandidatesForTransformation();
        int numToTransform = docBlockMeta.getNumberOfBlocksToTransform();
        // Clamped so that every delayed callback below still finds a candidate in the list.
        if (numToTransform > candidates.Count)
        {
            numToTransform = candidates.Count;
        }

        for (int i = 0; i < numToTransform; i++)
        {
            // Shots are spaced transformationEffectOffset apart. Each block is chosen only when
            // its callback runs and is then removed from the local list, so no block is picked
            // twice.
            AnimationHelper.playAfterDelay(this, i * transformationEffectOffset, () =>
            {
                var block = candidates[MightyRandom.Range(0, candidates.Count)];
                candidates.Remove(block);

                var position = block.controller.transform.position;
                Action shootEffect = () =>
                {
                    var controller = block.controller;
                    var blockType = docBlockMeta.getEffectBlockType(DocBlockEffect.blockTransformation);

                    // The old block's objective count is removed here and the replacement's is
                    // added after the swap, so the objective totals stay balanced.
                    SingletonMono<PlaytimeOverseer>.instance.checkBlockForChangeToObjectiveTotalCount(controller, -1);
                    // The replacement keeps the old block's treasure type and z rotation, and the
                    // flag from isRandomRotatedBlock is passed for directional types.
                    var replacementBlock = SingletonMono<PlaytimeOverseer>.instance.levelBuilder.replaceBlock(
                            controller,
                            blockType,
                            controller.treasure.treasureType(),
                            controller.transform.localEulerAngles.z,
                            isRandomRotatedBlock(blockType));

                    replacementBlock.polymorphBlockEffect();
                    SingletonMono<PlaytimeOverseer>.instance.checkBlockForChangeToObjectiveTotalCount(replacementBlock, 1);
                };

                fireEffectProjectile(ShootingEffect.TransformBlock, position, shootEffect);
            });
        }

        // For example, 3 transforms with an offset of 0.5 fire at 0, 0.5 and 1.0 s, and the flight
        // lasts (3+1)*0.5 = 2 s, so it outlasts the last shot.
        flyAcrossLevel((numToTransform + 1) * transformationEffectOffset);
    }

    private void addBlocksEffect()
    {
        var emptySpots = SingletonMono<PlaytimeOverseer>.instance.allEmptySpots();
        int numToAdd = docBlockMeta.getNumberOfBlocksToAdd();

        for (int i = 0; i < numToAdd; i++)
        {
            if (emptySpots.Count == 0)
            {
                break;
            }

            // The cell is popped right away, outside the delayed callback, so each scheduled shot
            // aims at a different empty cell.
            var position = emptySpots.PopRandom<Vector2i>();
            AnimationHelper.playAfterDelay(this, i * addBlockEffectOffset, () =>
            {
                var worldPosition = SingletonMono<PlaytimeOverseer>.instance.levelBuilder.worldPosition(position.x, position.y);
                Action shootEffect = () =>
                {
                    var type = docBlockMeta.getEffectBlockType(DocBlockEffect.addBlocks);
                    SingletonMono<PlaytimeOverseer>.instance.checkForChangeToObjectiveTotalCount(type, 1);

                    // The row (y) is passed before the column (x).
                    var block = SingletonMono<PlaytimeOverseer>.instance.levelBuilder.instantInsertBlockAt(
                        type,
                        docBlockMeta.getAddedBlockHP(),
                        position.y,
                        position.x,
                        isSilent: true);

                    // A jelly block also adds its secondary block type to the objective totals.
                    if (type == BlockType.jelly)
                    {
                        SingletonMono<PlaytimeOverseer>.instance.checkForChangeToObjectiveTotalCount(block.secondaryBlockType, 1);
                    }

                    block.addNewBlockEffect();
                };

                fireEffectProjectile(ShootingEffect.AddBlock, worldPosition, shootEffect);
            });
        }

        // The duration uses the requested count, even if the loop stopped early for lack of empty
        // cells.
        flyAcrossLevel((numToAdd + 1) * addBlockEffectOffset);
    }

    private enum ShootingEffect
    {
        AddBlock,
        TransformBlock
    }
    /// <summary>
    /// The gun turns toward the target over a quarter of the effect's per-shot offset (0.3 * 0.25 =
    /// 0.075 s with defaults). It then fires a pooled projectile from fireTransform and hands it
    /// effectResult, so the board change happens in that callback rather than here.
    /// </summary>
    private void fireEffectProjectile(ShootingEffect effect, Vector3 targetPosition, System.Action effectResult)
    {
        float rotateFraction = addBlockEffectOffset;
        string projectileName = AddEffectProjectileKey;
        string soundToPlay = "EVENT_Doc_Attack_AddBlocksFire";

        if (effect == ShootingEffect.TransformBlock)
        {
            rotateFraction = transformationEffectOffset;
            projectileName = TransformEffectProjectileKey;
            soundToPlay = "EVENT_Doc_Attack_TransformFire";
        }

        var targetDirection = (targetPosition - gunTransform.position).normalized;
        // For a target straight to the right, atan2 gives 0 degrees, so the angle is -90.
        float angle = Mathf.Atan2(targetDirection.y, targetDirection.x) * Mathf.Rad2Deg - GunRotationOffset;
        Quaternion targetRotation = Quaternion.AngleAxis(angle, Vector3.forward);

        AnimationHelper.lerpMe(this, rotateFraction * 0.25f, rotateArmCurve, alpha =>
        {
            // Each frame slerps from the gun's current rotation, not from where it started, so the
            // turn speeds up toward the end.
            gunTransform.rotation = Quaternion.Slerp(gunTransform.rotation, targetRotation, alpha);
        }, () =>
        {
            addGunMuzzleFlash.Play();
            var obj = SingletonMono<ObjectFactory>.instance.pooledObject(projectileName);
            var proj = obj.GetComponent<Projectile>();
            // Unparented so the projectile's flight does not follow the pool object's parent.
            proj.transform.parent = null;
            proj.fireProjectile(fireTransform.position, targetPosition, effectResult);
            fireAnimation.goForward();
            SoundController.playSoundEvent(soundToPlay);
        });
    }

    /// <summary>
    /// Block types that transformation creates with a random rotation.
    /// </summary>
    private bool isRandomRotatedBlock(BlockType blockType)
    {
        return blockType == BlockType.angle ||
               blockType == BlockType.angleEdge ||
               blockType == BlockType.armouredAngle ||
               blockType == BlockType.armouredSquareOneSide ||
               blockType == BlockType.armouredSquareTwoSides ||
               blockType == BlockType.edge ||
               blockType == BlockType.direction;
    }

    private List<BlockLayout> determineCandidatesForTransformation()
    {
        // A new list, so removing candidates does not change the level builder's collection.
        var candidates = new List<BlockLayout>(SingletonMono<PlaytimeOverseer>.instance.levelBuilder.allActiveSolidBlocks());
        // Blocks already of a type this effect can produce are left out, and so is the block type
        // that the level's objective mode depends on.
        var blocksToExclude = new List<BlockType>(docBlockMeta.blocksToChangeTo);

        if (levelMeta.objectiveMode == LevelObjectiveMode.pineapples)
        {
            blocksToExclude.Add(BlockType.pineapple);
        }
        else if (levelMeta.objectiveMode == LevelObjectiveMode.pinatas)
        {
            blocksToExclude.Add(BlockType.pinata);
        }
        else if (levelMeta.objectiveMode == LevelObjectiveMode.painting)
        {
            blocksToExclude.Add(BlockType.painting);
        }

        candidates.RemoveAll(block => blocksToExclude.Contains(block.controller.blockType));

        return candidates;
    }

    /// <summary>
    /// Turns off gameplay input, shakes and darkens the screen, raises the bottom bar, and starts
    /// the fly-in halfway through the shake (0.25 s with the default 0.5).
    /// </summary>
    private void setSceneForDocBlock(Action gameplayEffect)
    {
        toggleGameplayUI(isEnabled: false);

        var shakeParams = new ShakeParams(1f, screenshakeTime);
        NotificationServer.instance.postNotification("ShakeShake", shakeParams);
        NotificationServer.instance.postNotification("DocBlockDarkenTheme", true);

        SoundController.playSoundEvent("EVENT_Doc_Screen_Dark");

        SingletonMono<BottomBar>.instance.holderAnimator.goForward();

        float waitTime = screenshakeTime * 0.5f;
        AnimationHelper.playAfterDelay(this, waitTime, () =>
        {
            flyIntoLevel(gameplayEffect);
        });
    }

    private void flyIntoLevel(Action gameplayEffect)
    {
        // If the character is already shown, a second fly-in is not started.
        if (docLevelParent.activeSelf)
        {
            return;
        }

        normalArmsParent.SetActive(true);
        sadArmsParent.SetActive(false);
        docLevelParent.SetActive(true);
        movementParent.gameObject.SetActive(true);

        // The character animator's lowBlocks flag is held true during the visit; flyOut restores
        // it from PlaytimeOverseer.
        SingletonMono<PlaytimeOverseer>.instance.characterAnimator.animatorController.SetBool("lowBlocks", true);

        AnimationHelper.lerpMe(this, flyInTime, alpha =>
        {
            var curvedAlpha = flyInCurve.Evaluate(alpha);
            movementParent.position = Vector3.Lerp(flyInPoint.position, attackStartPoint.position, curvedAlpha);
        }, () =>
        {
            // With no effect, the sad arms play for four times pauseBeforeFlyingOut (2 s with the
            // default) and then flyOut runs directly, without flyAcrossLevel.
            if (gameplayEffect == null)
            {
                normalArmsParent.SetActive(false);
                sadArmsParent.SetActive(true);
                sadAnimator.playForward();

                float sadTime = pauseBeforeFlyingOut * 4f;
                AnimationHelper.playAfterDelay(this, sadTime, () =>
                {
                    sadAnimator.stop();
                    flyOut();
                });
            }
            else
            {
                normalArmsParent.SetActive(false);
                setUpAttackAnimator.playForward();

                SoundController.playSoundEvent("EVENT_Doc_Laugh");

                // Each effect method calls flyAcrossLevel itself, and that continues the chain to
                // flyOut.
                AnimationHelper.playAfterDelay(this, holdBeforeGameplayEffect, gameplayEffect);
            }
        });
    }

    private void flyAcrossLevel(float time)
    {
        AnimationHelper.lerpMe(this, time, alpha =>
        {
            var curvedAlpha = flyAcrossCurve.Evaluate(alpha);
            movementParent.position = Vector3.Lerp(attackStartPoint.position, attackEndPoint.position, curvedAlpha);
        }, () =>
        {
            // Stops the healing muzzle flash, which healBlocksEffect started, before the pause and
            // the fly-out.
            healGunMuzzleFlash.Stop(withChildren: true);
            AnimationHelper.playAfterDelay(this, pauseBeforeFlyingOut, () =>
            {
                flyOut();
            });
        });
    }

    private void flyOut()
    {
        // Resets the pivot and the aimed gun before moving out.
        docPivotTransform.rotation = Quaternion.LookRotation(Vector3.forward);
        gunTransform.localRotation = gunLocalRotation;

        AnimationHelper.lerpMe(this, flyOutTime, alpha =>
        {
            var curvedAlpha = flyOutCurve.Evaluate(alpha);
            movementParent.position = Vector3.Lerp(attackEndPoint.position, flyOutPoint.position, curvedAlpha);
            // Blends from the current angles each frame, so the pivot settles at zero by the end
            // of the curve.
            docPivotTransform.transform.localEulerAngles = Vector3.Lerp(docPivotTransform.transform.localEulerAngles, Vector3.zero, curvedAlpha);
            setUpAttackAnimator.moveToFront();
            healAnimation.stop();
            healAnimation.moveToFront();
        }, () =>
        {
            // Must run before cleanup, because cleanup sets onVisitCompletion to null.
            if (onVisitCompletion != null)
            {
                onVisitCompletion();
            }

            cleanup();
            // Comes after cleanup has cleared IsVisitingLevel, so the stop-drag check no longer
            // holds drag input off when it is turned back on.
            toggleGameplayUI(isEnabled: true);
            SingletonMono<PlaytimeOverseer>.instance.characterAnimator.animatorController.SetBool("lowBlocks", SingletonMono<PlaytimeOverseer>.instance.lowBlocks);

            NotificationServer.instance.postNotification("DocBlockDarkenTheme", false);
        });
    }

    private void toggleGameplayUI(bool isEnabled)
    {
        TopBar.setPauseInteractiveState(isEnabled);
        DragInput.tryEnableDragInput(isEnabled);
    }

    /// <summary>
    /// Puts the character back to its hidden resting state, restoring its head and body art,
    /// animators, pivot and gun rotation.
    /// </summary>
    private void cleanup(bool isFirstCall = false)
    {
        IsVisitingLevel = false;
        docLevelParent.SetActive(false);
        movementParent.gameObject.SetActive(false);
        setUpAttackAnimator.moveToFront();
        fireAnimation.moveToFront();
        headRenderer.vectorGraphics = headAsset;
        bodyRenderer.vectorGraphics = bodyAsset;

        // The bottom bar is reversed only after a real visit has raised it, not on the call from
        // Start.
        if (!isFirstCall)
        {
            SingletonMono<BottomBar>.instance.holderAnimator.goReverse();
        }

        onVisitCompletion = null;
        docPivotTransform.rotation = Quaternion.LookRotation(Vector3.forward);
        gunTransform.localRotation = gunLocalRotation;
    }

    /// <summary>
    /// Registered with DragInput in Start; returns true while a visit is running.
    /// </summary>
    private bool isDocBlockStoppingDragInputEnable()
    {
        return IsVisitingLevel;
    }

    /// <summary>
    /// Draws the four path points in the editor: red for fly-in, blue for attack start, cyan for
    /// attack end and green for fly-out.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawCube(flyInPoint.position, Vector3.one);

        Gizmos.color = Color.blue;
        Gizmos.DrawCube(attackStartPoint.position, Vector3.one);

        Gizmos.color = Color.cyan;
        Gizmos.DrawCube(attackEndPoint.position, Vector3.one);

        Gizmos.color = Color.green;
        Gizmos.DrawCube(flyOutPoint.position, Vector3.one);
    }


    public void fakeTestDocBlock(int index)
    {
    }

    public void setToWarningCount()
    {
    }
}

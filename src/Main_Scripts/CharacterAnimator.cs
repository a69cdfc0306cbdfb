/*
 * Drives the character's Animator and a pool of follow balls that trail it. Follow balls come from
 * ballPool or are instantiated under this transform, live in ballsWhatFollow while active, and go
 * back to the pool through clearFollowBalls or removeFollowBall after prepareForPool. Layout uses
 * sortBalls to group balls by type and layoutBalls to spread them from one of two anchors. The
 * victory path lays them across the full width and fires them off with staggered delays. Animation
 * triggers set Animator bools and crossfade to named states, most of them only while the
 * animator's object is active in the hierarchy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class CharacterAnimator : MonoBehaviour
{
    public SimpleAnimator resetToCenter;
    public float startingXOffset = 14f;
    public float enterAnimSpeed = 1f;
    public float deathAnimationDelay = 0.35f;
    public float cutoutOverlayDelay = 0.6f;

    public Animator animatorController;
    public AnimationPiffleActivateObjects piffleAnimationObjectActivator;
    public Transform characterGeo;
    public CharacterBlink characterBlinker;

    public SimpleAnimator cutOutOverlay;
    public SimpleAnimationMalletBlock malletBlockAnimation;
    public SimpleAnimationShuffleAnimation shuffleBlockAnimation;
    /// <summary>
    /// Holds resetToCenter's forward speed while reset runs it at enterAnimSpeed; the restart's
    /// completion delegate writes it back.
    /// </summary>
    float saveCenterAnimSpeed = 0.0f;

    public AnimationCurve characterXOffset;
    Vector3 characterLocalPos;
    public float maxRightSideExtent = 8f;

    public Transform victoryLaunchAnchor;
    [Header("Ball Following")]
    public FollowBall followBallPrefab;
    public Transform followBallAnchorLeft, followBallAnchorRight;
    public float followBallSpacing;

    public float maxXExtent = 8f;
    float fireworksDelayTimer;
    float fireworksDelayTime = 0.4f;

    /// <summary>
    /// Inactive follow balls waiting for reuse, while ballsWhatFollow holds the active ones. The
    /// return paths enqueue a ball and then clear or remove it from the active list, so it sits in
    /// only one of the two.
    /// </summary>
    private Queue<FollowBall> ballPool = new Queue<FollowBall>(32);
    private List<FollowBall> ballsWhatFollow = new List<FollowBall>(32);
    /// <summary>
    /// Scratch lists reused by sortBalls to bucket balls by type without allocating new lists on
    /// each call.
    /// </summary>
    private List<FollowBall> sortingList1 = new List<FollowBall>(16);
    private List<FollowBall> sortingList2 = new List<FollowBall>(16);
    private List<FollowBall> sortingList3 = new List<FollowBall>(16);

    /// <summary>
    /// Flips on every throw, so consecutive throws alternate between the two throw states.
    /// </summary>
    bool crossfadeAnim = true;

    public void checkCharacterScreenEdge()
    {
        characterLocalPos = characterGeo.localPosition;
        // Left of maxRightSideExtent the geometry sits centred. At or beyond it, the geometry's
        // local x is replaced by the curve value at the world x, not added to it.
        if (transform.position.x < maxRightSideExtent)
        {
            characterLocalPos.x = 0f;
            characterGeo.localPosition = characterLocalPos;
        }
        else
        {
            characterLocalPos.x = characterXOffset.Evaluate(transform.position.x);
        }

        characterGeo.localPosition = characterLocalPos;
    }

    public float adjustedXPositionForScreenEdge(float sourceX)
    {
        // Adds the curve's value at sourceX to sourceX; for example, a curve value of -2 at 10
        // returns 8.
        return sourceX + characterXOffset.Evaluate(sourceX);
    }

    public void showHappy(float delay = 0.35f)
    {
        // Only a positive delay plays anything: with a delay of zero or less, neither the sound
        // nor the crossfade runs.
        if (delay > 0f)
        {
            AnimationHelper.playAfterDelay(this, delay, delegate ()
            {
                SoundController.playSoundEvent("UI_Character_Happy_Piffle");
                animatorController.CrossFade("Character_Happy", 0.05f);
            });
        }
    }

    public void showScared()
    {
        animatorController.SetBool("lowBlocks", true);
    }

    public void setVisibleState(bool isVisible)
    {
        if (isVisible == true && characterGeo.gameObject.activeSelf == false)
        { SoundController.playSoundEvent("UI_Character_Appear_Piffle"); } //we only want to play the sound upon appearing
        
        characterGeo.gameObject.SetActive(isVisible);
    }


    FollowBall nextFollowBall()
    {
        // Reuses a pooled ball when one is available. Otherwise it instantiates the prefab as a
        // child of this transform, keeping the prefab's local transform values because
        // worldPositionStays is false.
        if (ballPool.Count > 0)
        {
            return ballPool.Dequeue();
        }
        else
        {
            GameObject newBallGo = GameObject.Instantiate(followBallPrefab.gameObject, transform, false);
            return newBallGo.GetComponent<FollowBall>();
        }
    }

    public void clearFollowBalls()
    {
        int ballsLeftCount = ballsWhatFollow.Count;
        // Null entries are skipped rather than pooled, and the list is cleared afterwards.
        for (int i = 0; i < ballsLeftCount; i++)
        {
            if (ballsWhatFollow[i] != null)
            {
                ballsWhatFollow[i].prepareForPool();
                ballPool.Enqueue(ballsWhatFollow[i]);
            }
        }
        ballsWhatFollow.Clear();
    }

    public void addFollowBall(Physics2DBall ballToMimic, bool layout = true, bool wandering = false)
    {
        FollowBall newFollowBall = nextFollowBall();
        // The ball is reset from the given ball and passed the right anchor's local y before it is
        // shown.
        newFollowBall.resetToBall(ballToMimic, followBallAnchorRight.localPosition.y);
        newFollowBall.gameObject.SetActive(true);
        newFollowBall.wander(wandering);

        ballsWhatFollow.Add(newFollowBall);

        // Passing layout false skips sorting and layout, leaving both to a later sortBalls and
        // layoutBalls or lineUpBalls call.
        if (layout)
        {
            sortBalls();
            layoutBalls(transform.position.x);
        }
    }

    public void removeFollowBall()
    {
        if (ballsWhatFollow.Count == 0)
        {
            return;
        }

        // Removes the first entry. After sortBalls this is a ball of neither standard nor super
        // type if one exists, then a super, then a standard. The remaining balls are laid out
        // again but not re-sorted.
        ballsWhatFollow[0].prepareForPool();
        ballPool.Enqueue(ballsWhatFollow[0]);
        ballsWhatFollow.RemoveAt(0);
        layoutBalls(transform.position.x);
    }

    public void prepareFollowsForMove()
    {
        // Pairs with restoreFollowsAfterMove: this has each ball save its position, and the other
        // returns each ball to it.
        int ballsLeftCount = ballsWhatFollow.Count;
        for (int i = 0; i < ballsLeftCount; i++)
        {
            if (ballsWhatFollow[i] != null)
            {
                ballsWhatFollow[i].savePosition();
            }
        }
    }

    public void restoreFollowsAfterMove()
    {
        int ballsLeftCount = ballsWhatFollow.Count;
        for (int i = 0; i < ballsLeftCount; i++)
        {
            if (ballsWhatFollow[i] != null)
            {
                ballsWhatFollow[i].returnToSavedPosition();
            }
        }
    }

    public void lineUpBalls(float xOffset)
    {
        sortBalls();

        int ballsLeftCount = ballsWhatFollow.Count;
        for (int i = 0; i < ballsLeftCount; i++)
        {
            // Wandering is turned off for every ball first, because layoutBalls skips wandering
            // balls; this way every ball gets a slot in the row.
            if (ballsWhatFollow[i] != null)
            {
                ballsWhatFollow[i].wander(false);
            }
        }
        layoutBalls(xOffset);
    }

    public void sortBalls()
    {
        sortingList1.Clear();
        sortingList2.Clear();
        sortingList3.Clear();
        int ballsLeftCount = ballsWhatFollow.Count;
        for (int i = 0; i < ballsLeftCount; i++)
        {
            if (ballsWhatFollow[i] == null)
            {
                continue;
            }

            // There are three buckets: standard, super, and every other type. The rebuilt list
            // puts other types first, then super, then standard, and drops nulls.
            if (ballsWhatFollow[i].ballType == BallType.standard)
            {
                sortingList1.Add(ballsWhatFollow[i]);
            }
            else if (ballsWhatFollow[i].ballType == BallType.super)
            {
                sortingList2.Add(ballsWhatFollow[i]);
            }
            else
            {
                sortingList3.Add(ballsWhatFollow[i]);
            }
        }
        ballsWhatFollow.Clear();
        ballsWhatFollow.AddRange(sortingList3);
        ballsWhatFollow.AddRange(sortingList2);
        ballsWhatFollow.AddRange(sortingList1);
    }

    public void layoutBalls(float xOffset)
    {
        Transform anchor = null;
        float sign = 1f;
        float offset = 1f;
        float width = 0f;

        // A negative xOffset lays balls out from the right anchor moving toward +x; otherwise they
        // go from the left anchor toward -x. width is the room between the anchor's world x and
        // the maxXExtent edge on that side.
        if (xOffset < 0)
        {
            anchor = followBallAnchorRight;
            sign = 1f;
            width = maxXExtent - anchor.position.x;
        }
        else
        {
            anchor = followBallAnchorLeft;
            sign = -1f;
            width = anchor.position.x + maxXExtent;
        }

        // The width is shared among all balls and the result capped at followBallSpacing. For
        // example, maxXExtent 8 and a right anchor at x 2 give width 6; with 4 balls that is 1.5,
        // cut to 1 if followBallSpacing is 1. With no balls the float division does not throw and
        // the loop does nothing.
        var activeBalls = ballsWhatFollow.Count;
        // follow ball layout using screen width
        offset = width / activeBalls;
        if (offset > followBallSpacing)
        {
            offset = followBallSpacing;
        }

        Vector3 dest = Vector3.zero;
        for (int i = 0; i < activeBalls; i++)
        {
            // Wandering balls keep their own movement and take no slot, so the next placed ball
            // uses the same dest.
            if (ballsWhatFollow[i] == null || ballsWhatFollow[i].wandering)
            {
                continue;
            }

            // dest starts at zero and grows by offset in the sign's direction after each placed
            // ball; getTo receives the anchor and this dest.
            ballsWhatFollow[i].getTo(anchor, dest);
            dest.x += offset * sign;
        }
    }

    #region Ball Launche

    public void layoutBallsForVictoryLaunch(float xOffset)
    {
        // layout balls symmetrically, start around fulcrum
        Transform anchor = null;
        float sign = 1f;
        float offset = 1f;
        float width = 0f;

        // The side choice is the reverse of layoutBalls: a positive xOffset uses the right anchor,
        // starting at -maxXExtent minus its local x and stepping toward +x. Otherwise the row
        // starts at maxXExtent minus the left anchor's local x and steps toward -x.
        if (xOffset > 0)
        {
            anchor = followBallAnchorRight;
            sign = 1f;
            width = -maxXExtent - followBallAnchorRight.localPosition.x;
        }
        else
        {
            anchor = followBallAnchorLeft;
            sign = -1f;
            width = maxXExtent - followBallAnchorLeft.localPosition.x;
        }

        // Balls are spread over the full 2 × maxXExtent span regardless of followBallSpacing; with
        // maxXExtent 8 and 8 balls each step is 2. Null entries do not advance dest.
        var ballsCount = ballsWhatFollow.Count;
        // follow ball layout using screen width
        offset = maxXExtent * 2f / ballsCount;

        Vector3 dest = new Vector3(width, 0f);
        for (int i = 0; i < ballsCount; i++)
        {
            if (ballsWhatFollow[i] != null)
            {
                ballsWhatFollow[i].getTo(anchor, dest);
                dest.x += offset * sign;
            }
        }

        // The launch starts 0.2 seconds after the layout is requested.
        AnimationHelper.playAfterDelay(this, 0.2f, () =>
        {
            victoryBallLaunch();
        });
    }

    private void victoryBallLaunch()
    {
        int ballCount = ballsWhatFollow.Count;
        fireworksDelayTimer = 0f;

        // The per-ball stagger shrinks as the ball count grows: the bonus is min(count × 0.01,
        // 0.5) × fireworksDelayTime. With the default 0.4 s and 20 balls the bonus is 0.08, so
        // balls fire 0.32 s apart; from 50 balls on, the step bottoms out at 0.2 s.
        float delayBonus = Mathf.Min((ballCount * 0.01f), 0.5f);
        delayBonus = fireworksDelayTime * delayBonus;
        for (int i = 0; i < ballCount; i++)
        {
            if (ballsWhatFollow[i] != null)
            {
                ballsWhatFollow[i].fireWorks(fireworksDelayTimer, maxXExtent);
                // Only non-null balls advance the timer, so the stagger has no gaps.
                fireworksDelayTimer += fireworksDelayTime - delayBonus;
            }
        }
    }

    public void cleanUpVictory()
    {
        clearFollowBalls();
        fireworksDelayTimer = 0f;
    }
#endregion

    public void reset(bool resetStartingX = true, bool doClearFollowBalls = true)
    {
        if (doClearFollowBalls)
        {
            clearFollowBalls();
        }

        // Moves the character to startingXOffset on world x, keeping y and z.
        if (resetStartingX)
        {
            Vector3 playerPos = transform.position;
            playerPos.x = startingXOffset;
            transform.position = playerPos;
        }

        // play the little slide in animation
        saveCenterAnimSpeed = resetToCenter.forwardSpeed;
        // The slide-in runs at enterAnimSpeed, and the completion delegate restores the speed
        // saved just above once the slide finishes.
        resetToCenter.forwardSpeed = enterAnimSpeed;
        resetToCenter.moveToFront();
        resetToCenter.restartAnimation(true, delegate () { resetToCenter.forwardSpeed = saveCenterAnimSpeed; });
        resetAnimations();

        // When follow balls are kept, the character also plays the happy reaction after 0.35 s.
        if (doClearFollowBalls == false)
        {
            showHappy(0.35f);
        }

        cutOutOverlay.moveToFront();

        // Clears any screen-edge offset left by checkCharacterScreenEdge.
        characterLocalPos = characterGeo.localPosition;
        characterLocalPos.x = 0f;
        characterGeo.localPosition = characterLocalPos;
    }


    public void lowBricks(bool bricksAreLow)
    {
        // The notification is posted even while the animator is inactive; only the Animator bool
        // depends on it being active in the hierarchy.
        NotificationServer.instance.postNotification("IsHiding", bricksAreLow);
        if (animatorController.gameObject.activeInHierarchy)
        {
            if (bricksAreLow)
            {
                animatorController.SetBool("lowBlocks", true);
            }
            else
            {
                animatorController.SetBool("lowBlocks", false);
            }
        }
    }

    public void playDeath()
    {
        string animationToPlay = "";
        if (transform.position.x <= 0f) // piffle is on right side of board
        {
            animationToPlay = "Character_Death_Right";
        }
        else 
        {
            animationToPlay = "Character_Death_Left";
        }
        animatorController.CrossFade(animationToPlay, 0.05f);

        // Balls are told to drop as the death state starts, and the cutout overlay follows after
        // cutoutOverlayDelay.
        dropBallsOnDeath();

        AnimationHelper.playAfterDelay(this, cutoutOverlayDelay, delegate ()
        {
            cutOutOverlay.goForward();
        });

        NotificationServer.instance.postNotification("SwapFrameSortingLayer", "Particles Front");

        //if the low blocks sound is still running, stop it
        if (SoundController.isSoundEventLooping("EVENT_Low_Block_Warning"))
        {
            SoundController.stopLoopingEvent("EVENT_Low_Block_Warning_loop");
        }
        SoundController.playSoundEvent("EVENT_Character_Die");
    }

    #region Animation Trigger

    public void aimAnimation(bool isAiming = true)
    {
        // The aim bool is set only while the animator is active, but outfits are refreshed on
        // every aim request.
        if (IsAnimatorReady())
        {
            animatorController.SetBool("aim", isAiming);
        }
        if (isAiming)
        {
            piffleAnimationObjectActivator.updateActiveOutfits();
        }

    }

    public void throwAnimation()
    {
        if (IsAnimatorReady())
        {
            animatorController.SetBool("aim", false);
            if (crossfadeAnim)
            {
                animatorController.CrossFade("Character_Throw_1", 0.085f);
            }
            else
            {
                animatorController.CrossFade("Character_Throw_2", 0.085f);
            }
            crossfadeAnim = !crossfadeAnim;
        }
    }

    public void idleAnimation(bool lowBlocks = false)
    {
        if (IsAnimatorReady())
        {
            animatorController.SetBool("aim", false);
            if (lowBlocks)
            {
                // A zero-length crossfade switches state at once, and the lowBlocks bool is set to
                // match the chosen state.
                animatorController.CrossFade("Character_LowBlocksScared", 0f);
                animatorController.SetBool("lowBlocks", true);
            }
            else
            {
                animatorController.CrossFade("Character_Idle", 0f);
                animatorController.SetBool("lowBlocks", false);
            }
        }
    }

    public void newBallAnimation()
    {
        // Skipped while the base layer is in Character_GrabObject, so the new-ball reaction does
        // not cut off an equip.
        if (IsAnimatorReady() && isGrabbingObject() == false)
        {
            SoundController.playSoundEvent("UI_Character_Positive_Piffle");
            animatorController.CrossFade("Character_NewBall", 0.05f);
        }
    }

    public void resetAnimations()
    {
        // Bools are cleared only while the animator is active, but the idle call, blink resume,
        // layer weights, reset state and Update run regardless.
        if (IsAnimatorReady())
        {
            animatorController.SetBool("gameOver", false);
            animatorController.SetBool("lowBlocks", false);
            animatorController.SetBool("aim", false);
            animatorController.SetBool("hasMallet", false);
        }
        idleAnimation(false);
        characterBlinker.pauseBlinking(false);

        // reset all layers weights to 0 except the base layer
        for (int i = 0; i < animatorController.layerCount; i++)
        {
            if (i == 0)
            {
                continue;
            }
            animatorController.SetLayerWeight(i, 0f);
        }
        // A zero-length crossfade followed by Update(0f) makes the Animator apply Character_Reset
        // and the new weights right away instead of on its next frame.
        animatorController.CrossFade("Character_Reset", 0f);
        animatorController.Update(0f);
    }

    /// <summary>
    /// Most triggers use this as the readiness test: the animator counts as ready when its
    /// GameObject is active in the hierarchy.
    /// </summary>
    bool IsAnimatorReady()
    {
        return animatorController.gameObject.activeInHierarchy;
    }

    public void animateFollowBalls(bool prepThrow)
    {
        int ballCount = ballsWhatFollow.Count;
        for (int i = 0; i < ballCount; i++)
        {
            if (ballsWhatFollow[i] != null)
            {
                ballsWhatFollow[i].prepForThrow(prepThrow);
            }
        }
    }

    public void dropBallsOnDeath()
    {
        int ballCount = ballsWhatFollow.Count;
        for (int i = 0; i < ballCount; i++)
        {
            if (ballsWhatFollow[i] != null)
            {
                ballsWhatFollow[i].removeFollowBallsOnDeath();
            }
        }
    }

    public void restoreBallsOnContinue()
    {
        int ballCount = ballsWhatFollow.Count;
        for (int i = 0; i < ballCount; i++)
        {
            if (ballsWhatFollow[i] != null)
            {
                ballsWhatFollow[i].resetHopAnimation();
            }
        }
    }

    public void equipHammerAnimation()
    {
        // The mallet outfit is added with the left-hand override name, and unequipMallet removes
        // it with the same pair. The grab state starts 0.3 s later.
        piffleAnimationObjectActivator.addToCurrentOutfits(CharacterOutfit.Mallet, "EquipLeftHand_Override");
        AnimationHelper.playAfterDelay(this, 0.3f, delegate ()
        {
            animatorController.CrossFade("Character_GrabObject", 0.05f);
        });
    }

    public void unequipMallet()
    {
        if (PlaytimeOverseer.instance.levelIsComplete)
        {
            return;
        } //don't drop the hammer if it's a win condition, just play the win animation

        piffleAnimationObjectActivator.removeOutfit(CharacterOutfit.Mallet, "EquipLeftHand_Override");
        animatorController.CrossFade("Character_DropObject", 0.1f);
    }

    public void equipSunglassesAnimation()
    {
        piffleAnimationObjectActivator.addToCurrentOutfits(CharacterOutfit.Sunglasses);
        animatorController.CrossFade("Character_GrabObject", 0.05f);
        // Sunglasses pause blinking; resetAnimations resumes it.
        characterBlinker.pauseBlinking(true);
    }

    public void equipTrafficOutfitAnimation(bool equip)
    {
        // Like unequipMallet, this changes nothing once the level is complete.
        if (PlaytimeOverseer.instance.levelIsComplete)
        {
            return;
        }

        if (equip)
        {
            piffleAnimationObjectActivator.addToCurrentOutfits(CharacterOutfit.TrafficPerson, "EquipRightHand_Override");
            animatorController.CrossFade("Character_GrabObject", 0.05f);
        }
        else
        {
            piffleAnimationObjectActivator.removeOutfit(CharacterOutfit.TrafficPerson, "EquipRightHand_Override");
            // Dropping uses Play rather than a crossfade, so it switches to Character_DropObject
            // without blending.
            animatorController.Play("Character_DropObject");

            AnimationHelper.playAfterDelay(this, 0.5f, delegate ()
            {
            });
        }
    }

    public void affectTrafficStop()
    {
        animatorController.CrossFade("Character_TrafficStop_HaltBlocks", 0.1f);
    }

    private bool isGrabbingObject()
    {
        // Checks only the base layer's current state, not a transition into it.
        return animatorController.GetCurrentAnimatorStateInfo(0).IsName("Character_GrabObject");
    }

    #endregion

}

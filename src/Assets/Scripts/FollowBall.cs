/*
 * Drives a decorative ball that copies a Physics2DBall's type and position, then hops, prepares
 * for a throw, dies or flies off as a firework. Idle and prep shapes are swapped by ball type, and
 * the standard skin is fetched from CraftingController at each swap. One shared hopper animation
 * is retuned by copying curves from either the normal or the prep-throw preset. resetHopAnimation
 * is the common return path: it also stops the death and firework animations and restores the idle
 * ground sound. Objects are recycled, with prepareForPool disabling them and resetToBall readying
 * them for the next ball.
 */
using UnityEngine;
using System;

public sealed class FollowBall : MonoBehaviour
{
    [Header("Setup")]
    public GameObject idleGeo;
    public SVGImporter.SVGRenderer idleRenderer;
    public GameObject prepGeo;
    public SVGImporter.SVGRenderer prepRenderer;
    public GameObject superIdleGeo;
    public GameObject superPrepGeo;
    public AnimationCurve superBounceYCurve;
    public AnimationCurve superPrepYCurve;
    public Transform scalar;
    public BallType ballType;

    public SimpleAnimator hopAnimator;
    
    public SimpleAnimationBallWanderer piffleWandererAnimation;
    /// <summary>
    /// Set by wander; it is the wanderer's speed cap that actually starts or stops the drift.
    /// </summary>
    public bool wandering;

    public SimpleAnimationBallHopper hopperAnimation;
    public SimpleAnimationBallHopper normalHopperAnimation;
    public SimpleAnimationBallHopper prepThrowHopperAnimation;

    public SimpleAnimator deathAnimator;
    public SimpleAnimationFollowBallDeath deathAnimation;

    public SimpleAnimator fireworkAnimator;

    public GameObject speedTrail;
    public Transform fireworkEndPoint;

    /// <summary>
    /// Only its x component is restored by returnToSavedPosition; the current y and z are kept.
    /// </summary>
    private Vector3 savedPosition;
    /// <summary>
    /// Scratch values rewritten by setNewFireWorkEndPos on each firework launch.
    /// </summary>
    private float adjustedDist;
    private float rightDist;
    private float leftDist;
    
    /// <summary>
    /// Guards prepForThrow so repeated requests for the state already in place do nothing.
    /// </summary>
    private bool isPreppedForThrow;


    /// <summary>
    /// Largest horizontal offset to either side of the ball for the firework end point, before it
    /// is clamped to the play area.
    /// </summary>
    private float dist = 6.5f; //6.5

    public void wander(bool doWander)
    {
        wandering = doWander;

        if (doWander)
        {
            // A cap of 0.65 lets the wanderer drift sideways; the cap of 0 below pins it in place.
            piffleWandererAnimation.xMoveSpeedMax = 0.65f;
        }
        else
        {
            piffleWandererAnimation.xMoveSpeedMax = 0;
        }

        piffleWandererAnimation.setDirection(true);
    }

    public void savePosition()
    {
        savedPosition = transform.position;
    }

    public void returnToSavedPosition()
    {
        Vector3 newPosition = transform.position;
        newPosition.x = savedPosition.x;
        transform.position = newPosition;
    }

    public void resetToBall(Physics2DBall ballToMimic, float localYPos)
    {
        // Scale and offset are cleared because the firework and death animations can leave the
        // child moved, scaled or rotated.
        scalar.localScale = Vector3.one;
        scalar.localPosition = Vector3.zero;

        ballType = ballToMimic.BallType;

        showIdle();

        // The world position is copied first to take the ball's x, then the local y is replaced so
        // the follow ball sits at the height the caller gives.
        transform.position = ballToMimic.transform.position;
        transform.localPosition = new Vector3(transform.localPosition.x, localYPos, transform.localPosition.z);

        isPreppedForThrow = false;

        resetHopAnimation();
    }

    void showIdle()
    {
        var craftingControler = CraftingController.instance;

        // A missing controller or asset leads to an error log and a null graphic on the renderer
        // rather than an exception.
        SVGImporter.SVGAsset crateBall = craftingControler?.currentPiffleSVG();

        if (crateBall == null)
        {
            MDebug.LogError("[FollowBall] could not find Piffle ball asset to assign during Idle function");
        }
        
        // Standard balls show the skinned idle shape and super balls the fixed super shape; both
        // prep shapes are hidden so only one form is visible.
        idleGeo.SetActive(ballType == BallType.standard);
        idleRenderer.vectorGraphics = crateBall;
        
        superIdleGeo.SetActive(ballType == BallType.super);

        superPrepGeo.SetActive(false);
        prepGeo.SetActive(false);
    }

    void showPrep()
    {
        var craftingControler = CraftingController.instance;

        SVGImporter.SVGAsset crateBall = craftingControler?.currentPifflePreparedSVG();

        if (crateBall == null)
        {
            MDebug.LogError("[FollowBall] could not find Piffle ball asset to assign during Prepare function");
        }

        // Mirrors showIdle, using the prepared skin and the prep shapes.
        prepGeo.SetActive(ballType == BallType.standard);
        prepRenderer.vectorGraphics = crateBall;

        superPrepGeo.SetActive(ballType == BallType.super);

        idleGeo.SetActive(false);
        superIdleGeo.SetActive(false);
    }

    public void prepareForPool()
    {
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    public void getTo(Transform trackingPosition, Vector3 offset)
    {
        // Activated first because a pooled follow ball may be inactive.
        gameObject.SetActive(true);

        // Halts coroutines on this component so that an earlier move started here stops writing
        // the position.
        StopAllCoroutines();

        Vector3 START_POSITION = transform.localPosition;
        Vector3 END_POSITION = trackingPosition.localPosition + offset;

        AnimationHelper.lerpMe(this, 0.2f,
            (float lerpValue) =>
            {
                // The end point is recomputed every step so the ball keeps up with a target that
                // moves during the 0.2 s blend; both positions are local, so they must share a
                // parent space to line up.
                END_POSITION = trackingPosition.localPosition + offset;
                transform.localPosition = Vector3.Lerp(START_POSITION, END_POSITION, lerpValue);
                
            },
            () =>
            {
                
                // The final step snaps exactly onto the latest target position.
                END_POSITION = trackingPosition.localPosition + offset;
                transform.localPosition = END_POSITION;
            }
        );
    }

    public void prepForThrow(bool prepThrow)
    {
        if (isPreppedForThrow == prepThrow)
        {
            return;
        }
        
        isPreppedForThrow = prepThrow;

        if (prepThrow)
        {
            showPrep();

            // Prep hops run at speed 8 instead of the idle speed of 2 set in resetHopAnimation.
            hopAnimator.forwardSpeed = 8f;
            hopAnimator.duration = 1f;

            hopperAnimation.yOffset = prepThrowHopperAnimation.yOffset;
            hopperAnimation.xScale = prepThrowHopperAnimation.xScale;
            hopperAnimation.yScale = prepThrowHopperAnimation.yScale;

            hopperAnimation.isSuperPiffle = this.ballType == BallType.super;

            // The idle ground loop is swapped for the prep loop; resetHopAnimation swaps them
            // back.
            SoundController.stopLoopingEvent("EVENT_Ball_Ground_Idle");
            SoundController.playLoopingEvent("EVENT_Ball_Ground_PrepThrow", "EVENT_Ball_Ground_PrepThrow");
        }
        else
        {
            resetHopAnimation();
        }
    }

    public void removeFollowBallsOnDeath()
    {
        hopAnimator.stop();
        deathAnimation.SetUpEndPoint();
        deathAnimator.goForward();
    }

    public void resetHopAnimation()
    {
        deathAnimator.stop();

        fireworkAnimator.stopAndMoveToFront();
        speedTrail.SetActive(false);

        // Clears the tilt applied by setNewFireWorkEndPos.
        scalar.rotation = Quaternion.Euler(0f, 0f, 0f);

        hopAnimator.goForward();
        hopAnimator.forwardSpeed = 2f;
        hopAnimator.duration = 1f;

        // The ball type may have changed since the last swap, so shapes and skin are refreshed
        // here.
        showIdle();

        hopperAnimation.yOffset = normalHopperAnimation.yOffset;
        hopperAnimation.xScale = normalHopperAnimation.xScale;
        hopperAnimation.yScale = normalHopperAnimation.yScale;

        hopperAnimation.isSuperPiffle = this.ballType == BallType.super;

        // Super balls hop for 2 s instead of 1 and use their own bounce curve in place of the
        // normal y offset.
        if (this.ballType == BallType.super)
        {
            hopAnimator.duration = 2f;
            hopperAnimation.yOffset = superBounceYCurve;
            scalar.transform.localScale = Vector3.one;
        }

        // The idle loop is restarted only when no instance of it is playing, so several follow
        // balls resetting together start it once.
        if (SoundController.instance.eventPlayingCount("EVENT_Ball_Ground_Idle") == 0)
        {
            SoundController.stopLoopingEvent("EVENT_Ball_Ground_PrepThrow");
            SoundController.playLoopingEvent("EVENT_Ball_Ground_Idle", "EVENT_Ball_Ground_Idle");
        }
    }

    public void fireWorks(float time, float maxXExtent)
    {
        // The end point and the ball's tilt are chosen now, before the delay, so the ball is
        // already aimed when it launches.
        setNewFireWorkEndPos(maxXExtent);
   
        AnimationHelper.playAfterDelay(this, time, () =>
        {
            hopAnimator.stop();
            speedTrail.SetActive(true);

            // Launch and explosion sounds are skipped while any post-level success panel is up;
            // otherwise the explosion follows the launch by 0.8 s.
            if (!isShowingPostLevelSuccessPanel())
            {
                SoundController.playSoundEvent("EVENT_LevelComplete_BallLaunch");
                AnimationHelper.playAfterDelay(this, 0.8f, () =>
                {
                    SoundController.playSoundEvent("EVENT_LevelComplete_BallExplode");
                });
            }

            fireworkAnimator.goForward(()=>
            {
                // The end point returns to its local origin once the flight finishes, ready for
                // the next launch.
                fireworkEndPoint.localPosition = Vector3.zero;
            });
        });
    }

    private bool isShowingPostLevelSuccessPanel()
    {
        return (MenuController.panelIsShowing("GameSuccessPanel") || MenuController.panelIsShowing("DailySeededSuccessPanel") || MenuController.panelIsShowing("ThreeStageEventProgress") || MenuController.panelIsShowing("ThreeStageEventSuccess"));
    }

    private void setNewFireWorkEndPos(float maxXExtent)
    {
        rightDist = dist;
        leftDist = -dist;

        // Only the side the ball is on gets clamped. With dist 6.5, maxXExtent 8 and x 3,
        // adjustedDist is 5, which is below 6.5, so x is drawn from -6.5 to 5. At x -3,
        // adjustedDist is -5, which is above -6.5, so the range is -5 to 6.5.
        if (transform.position.x > 0f)
        {
            adjustedDist = maxXExtent - transform.position.x;

            if (adjustedDist < dist)
            {
                rightDist = adjustedDist;
            }
        }
        else
        {
            adjustedDist = -maxXExtent - transform.position.x;

            if (adjustedDist > -dist)
            {
                leftDist = adjustedDist;
            }
        }

        var newPosition = fireworkEndPoint.localPosition;
        newPosition.x = UnityEngine.Random.Range(leftDist, rightDist);
        // The local height is drawn between 8 and 20.
        newPosition.y = UnityEngine.Random.Range(8f, 20f);
        fireworkEndPoint.localPosition = newPosition;

        var newVector = fireworkEndPoint.position - transform.position;
        newVector.Normalize();

        // Atan2 gives the direction's angle from the x axis in degrees; subtracting 90 turns the
        // scalar's up axis, rather than its right axis, toward the end point.
        var newRotation = Mathf.Atan2(newVector.y, newVector.x) * 180 / Mathf.PI;
        scalar.rotation = Quaternion.Euler(0f, 0f, newRotation - 90f);
    }
}

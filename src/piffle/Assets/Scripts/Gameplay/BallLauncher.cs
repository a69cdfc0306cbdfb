/*
 * Runs the ball-throwing part of a turn: it keeps an inventory of ball types, launches pooled
 * Physics2DBall objects from this transform at a timed rate, and tracks each ball until it comes
 * back. bootstrap must run first, since it caches the transform, fills the pool and subscribes to
 * block damage; resetLevel then seeds the inventory. startBallLaunch starts the launchMachine
 * coroutine. Returning balls go through returnBallToPool, which counts launchCount down until
 * checkForAllBallsReturned calls ballsDidComplete. That leads to waitForEndOfTurn and
 * moveToFirstBackPosition, which moves the character to where the first ball landed and puts
 * returned balls back in the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class BallLauncher : MonoBehaviour {

    /// <summary>
    /// Prefab cloned by createBall for every ball, including the bomb and the template follow ball.
    /// </summary>
    public Physics2DBall standardBallPrefab;
    /// <summary>
    /// Kept across turns: launchBomb only takes a ball from the pool when this is null, and
    /// returnBombToPool deactivates it without enqueuing it.
    /// </summary>
    public Physics2DBall theBomb;

    public Transform characterTransform;
    public Transform centerPlayPosition;
    /// <summary>
    /// Set only in bootstrap; Update does nothing until then.
    /// </summary>
    private Transform thisTransform;

    /// <summary>
    /// Balls launched this turn; reset in startBallLaunch and used by currentBallCount.
    /// </summary>
    private int ballsLaunched;
    /// <summary>
    /// Balls returned this turn; the first return (count still 0) triggers firstBallDidReturn.
    /// </summary>
    private int returnCount;

    public GameObject ballGeo;
    public GameObject bombGeo;
    public DottedArrowPointer arrowPointer;

    public bool bombMode;
    /// <summary>
    /// Starts at the inventory size and drops by one per returned ball (set to 0 for a bomb); the
    /// turn completes when it equals capturedBalls.Count.
    /// </summary>
    public int launchCount;

    /// <summary>
    /// Base launch rate; launchMachine adds 0.01 per ball above ten.
    /// </summary>
    public float ballsPerSecond = 12.0f;
    public float launchVelocity = 25.0f;
    public int preloadPoolCount = 10;

    /// <summary>
    /// Both angles are overwritten in reset from environment keys, falling back to 0.0f.
    /// </summary>
    public float maxAngle = 79.0f;
    public float bufferAngle = 5.0f;

    /// <summary>
    /// Where the first ball of the turn came back; the character and xSpot are moved to its x.
    /// </summary>
    private Vector3 firstBallBackPosition = Vector3.zero;

    [Header("Character control")]
    public CharacterAnimator characterAnim;
    public CharacterFakeInertia fakeInertia;

    /// <summary>
    /// The character's target x is clamped to plus or minus this value.
    /// </summary>
    public float maxCharacterExtent = 9.0f;

    [Header("Tutorial")]
    public Transform xSpot;

    [Header("Fallback")]
    // general for-real bugfix in case the user is playing an alpha build. use 60 seconds.
    public float waitTimeWithNoBlockDamageBeforeWeEndTurn = 60.0f;

    /// <summary>
    /// Z rotation in degrees, applied to this transform every frame in Update.
    /// </summary>
    private float destinationLaunchAngle;

    // we are implementing our own priority queue, because the one in .Net is for comparable
    // structs only.  \0/
    private List<BallType> ballInventory = new List<BallType>(128);
    /// <summary>
    /// Balls collected during a turn are held here and only merged into ballInventory at the next
    /// startBallLaunch, so they never join the launch in progress.
    /// </summary>
    private List<BallType> newBalls = new List<BallType>(128);

    /// <summary>
    /// Next ballInventory index to launch; advances only while not paused.
    /// </summary>
    private int launchIndex;
    /// <summary>
    /// Saved in ballsDidComplete and handed to turnDidComplete.
    /// </summary>
    private int lastBallBounceCount;
    /// <summary>
    /// While true, launchMachine keeps ticking but launches nothing.
    /// </summary>
    private bool launchIsPaused;
    /// <summary>
    /// True while launchMachine is still throwing; pullBackAllBalls waits on it.
    /// </summary>
    private bool ballsAreLaunching;
    /// <summary>
    /// waitForEndOfTurn waits for this to clear, for about 0.4 seconds at most.
    /// </summary>
    private bool piffleIsMovingToFirstDown;
    /// <summary>
    /// One-shot flag set by showXSpot and cleared in moveToFirstBackPosition.
    /// </summary>
    private bool dontHideXSpot;

    // these are all the balls that are in play
    private List<Physics2DBall> capturedBalls = new List<Physics2DBall>();
    /// <summary>
    /// Non-bomb balls in flight; a captured ball stays here too.
    /// </summary>
    private List<Physics2DBall> launchedBalls = new List<Physics2DBall>(128);
    /// <summary>
    /// Returned balls are held here until moveToFirstBackPosition re-enqueues them; the list also
    /// blocks a ball from being counted back twice.
    /// </summary>
    private List<Physics2DBall> ballsWaitingToReturn = new List<Physics2DBall>();
    /// <summary>
    /// Inactive balls ready for reuse; nextBall creates a new one when this is empty.
    /// </summary>
    private Queue<Physics2DBall> poolQueue = new Queue<Physics2DBall>(128);

    /// <summary>
    /// A single pooled ball used only as the model for follow balls; it is never launched.
    /// </summary>
    private Physics2DBall templateBall;
    private WaitForSeconds waitForEndOfTurnDelay = new WaitForSeconds(0.1f);
    /// <summary>
    /// Refreshed by the BlockWasHit observer and read by stuckPiffleChecker.
    /// </summary>
    private float timeLastDamageHappened;


    /// <summary>
    /// Must be called before aiming works. The damage observer keeps the stuck-turn timer from
    /// firing while blocks are still being hit.
    /// </summary>
    public void bootstrap() {
        thisTransform = transform;

        preloadPool();
        clearArrow();
        arrowPointer.pruneArrow();

        // The observer is keyed by this gameObject, matching the removal in OnDestroy.
        NotificationServer.instance.addObserver(gameObject, "BlockWasHit", () => {
            timeLastDamageHappened = Time.time;
        });
    }

    void OnDestroy() {
        NotificationServer.instance.removeObserver(gameObject, "BlockWasHit");
    }

    private void preloadPool() {
        for (int i = 0; i < preloadPoolCount; i++) {
            addBallToPool();
        }
    }

    /// <summary>
    /// Pooled balls are created inactive so they stay out of play until launched.
    /// </summary>
    private void addBallToPool() {
        Physics2DBall checkMyBall = createBall();
        checkMyBall.gameObject.SetActive(false);
        poolQueue.Enqueue(checkMyBall);
    }

    public void clearArrow() {
        arrowPointer.hideArrow();
    }

    public void showArrow() {
        arrowPointer.showArrow();
    }

    /// <summary>
    /// Rejects angles beyond maxAngle plus bufferAngle and leaves the previous angle, and clamps
    /// angles inside the buffer. With 79 and 5, 90 returns false, 82 sets 79, and -50 sets -50.
    /// </summary>
    public bool setArrowLaunchAngle(float angle) {
        if (angle > maxAngle + bufferAngle) {
            return false;
        }

        if (angle < -maxAngle - bufferAngle) {
            return false;
        }
        else if (angle > maxAngle) {
            destinationLaunchAngle = maxAngle;
            return true;
        }
        else if (angle < -maxAngle) {
            destinationLaunchAngle = -maxAngle;
            return true;
        }
        else {
            destinationLaunchAngle = angle;
            return true;
        }
    }

    /// <summary>
    /// Besides resetting the arrow, this reloads the angle limits used by setArrowLaunchAngle.
    /// </summary>
    public void reset() {
        arrowPointer.initializeLaunchAngle();
        arrowPointer.hideArrow();

        maxAngle = EnvironmentController.floatForKey("max aiming arrow angle", 0.0f);
        bufferAngle = EnvironmentController.floatForKey("max aiming buffer angle", 0.0f);
    }

    /// <summary>
    /// During a turn this counts the balls the player has in hand. With inventory 10, 6 launched, 2
    /// returned and 1 new, that is 1 + 2 + 10 - 6 = 7 (4 unthrown, 2 back, 1 new).
    /// </summary>
    public int currentBallCount() {
        if (waitingForBalls) {
            return newBalls.Count + returnCount + ballInventory.Count - ballsLaunched;
        }
        else {
            return ballInventory.Count + newBalls.Count;
        }
    }

    /// <summary>
    /// True from startBallLaunch until ballsDidComplete or pullBackAllBallsImmediately; most
    /// end-of-turn paths check it first.
    /// </summary>
    public bool waitingForBalls { get; private set; }

    /// <summary>
    /// The pool grows by one whenever the inventory has at least as many balls as the pool holds,
    /// so a large launch needs fewer new objects.
    /// </summary>
    public void addBall(BallType theBall, float xPosition) {
        newBalls.Add(theBall);

        NotificationServer.instance.postNotification("BallWasAddedToLauncher");

        SingletonMono<PlaytimeOverseer>.instance.ballsCollectedThisLevel++;

        if (ballInventory.Count >= poolQueue.Count) {
            addBallToPool();
        }

        addFollowBallWithType(theBall, xPosition);
    }

    /// <summary>
    /// Clears every ball still in the scene, then seeds at least one standard ball through addBall,
    /// which also raises ballsCollectedThisLevel for each one.
    /// </summary>
    public void resetLevel(int startCount) {
        cleanUpLaunchedBalls();
        cleanUpCapturedBalls();
        cleanUpVictory();

        // sometimes a ball isn't registered in the launchedBalls list so
        // this will clean it up.
        launchedBalls.AddRange(FindObjectsOfType<Physics2DBall>());
        // The balls found by the scene search are returned through the same path as tracked balls.
        cleanUpLaunchedBalls();

        waitingForBalls = false;
        newBalls.Clear();
        ballInventory.Clear();

        bombMode = false;
        bombGeo.SetActive(false);
        ballGeo.SetActive(true);

        xSpot.gameObject.SetActive(false);

        // init balls
        if (startCount < 1) {
            startCount = 1;
        }

        for (int i = 0; i < startCount; i++) {
            addBall(BallType.standard, 0.0f);
        }

        characterAnim.lineUpBalls(transform.position.x);
    }

    /// <summary>
    /// Enqueues without a duplicate check, so it relies on launchedBalls having no repeats.
    /// </summary>
    private void cleanUpLaunchedBalls() {
        for (int i = 0; i < launchedBalls.Count; i++) {
            poolQueue.Enqueue(launchedBalls[i]);
            launchedBalls[i].goToThePool();
        }

        launchedBalls.Clear();
    }

    /// <summary>
    /// A captured ball is also still in launchedBalls, so cleanUpLaunchedBalls may already have
    /// enqueued it; the Contains check avoids a second copy in the queue.
    /// </summary>
    private void cleanUpCapturedBalls() {
        for (int i = 0; i < capturedBalls.Count; i++) {
            if (!poolQueue.Contains(capturedBalls[i])) {
                poolQueue.Enqueue(capturedBalls[i]);
            }
            capturedBalls[i].goToThePool();
        }

        capturedBalls.Clear();
    }

    public void cleanUpVictory() {
        characterAnim.cleanUpVictory();
    }

    /// <summary>
    /// Returns as soon as any ball is above the lowest block or moving upward. The magnet only
    /// appears early when every ball is at or below that line and falling. An empty list does
    /// nothing.
    /// </summary>
    public void checkBallsAllMovingAway(float lowestBlockPosY) {
        if (launchedBalls.Count == 0) {
            return;
        }

        for (int i = 0; i < launchedBalls.Count; i++) {
            if (launchedBalls[i].transform.position.y > lowestBlockPosY || launchedBalls[i].lastYVelo > 0.0f) {
                return;
            }
        }

        // ooh if we made it this far then all balls are headed downshow magnet early
        showMagnetEarly();
    }

    /// <summary>
    /// Skipped on tutorial levels; otherwise the magnet moves in with no delay.
    /// </summary>
    public void showMagnetEarly() {
        if (SingletonMono<PlaytimeOverseer>.instance.isTutorialLevel) {
            return ;
        }
        SingletonMono<BottomBar>.instance.moveMagnetIn(0.0f);
    }

    /// <summary>
    /// The merged inventory is sorted and then reversed, so ball types with higher enum values
    /// launch first. waitingForBalls is set before the coroutine starts so the return logic is
    /// active from the first launch.
    /// </summary>
    public void startBallLaunch() {
        if (newBalls.Count > 0) {
            ballInventory.AddRange(newBalls);
            ballInventory.Sort();
            ballInventory.Reverse();
            newBalls.Clear();
        }

        launchIndex = 0;
        ballsLaunched = 0;
        returnCount = 0;

        NotificationServer.instance.postNotification("IsHiding", false);

        waitingForBalls = true;
        StartCoroutine(launchMachine());
    }

    /// <summary>
    /// Polls once per frame, then runs completion exactly once.
    /// </summary>
    private IEnumerator waitForAllBallsToLaunch(System.Action completion) {
        while (ballsAreLaunching) {
            yield return null;
        }
        completion();
    }

    /// <summary>
    /// StopAllCoroutines also halts the stuck checker and any end-of-turn wait. waitingForBalls is
    /// cleared first, so the ballsDidComplete calls made by these returns exit at once and the
    /// normal end of turn does not run. The loop runs backwards because each return removes from
    /// launchedBalls.
    /// </summary>
    public void pullBackAllBallsImmediately() {
        StopAllCoroutines();
        ballsAreLaunching = false;
        waitingForBalls = false;

        for (int i = launchedBalls.Count-1; i >= 0; i--) {
            returnBallToPool(launchedBalls[i]);
        }
    }

    /// <summary>
    /// While balls are still launching this re-queues itself to run afterwards. It does not return
    /// balls; it fast-forwards time so they come back sooner, and does nothing if fast-forward is
    /// already on.
    /// </summary>
    public void pullBackAllBalls() {
        if (ballsAreLaunching) {
            StartCoroutine(waitForAllBallsToLaunch(pullBackAllBalls));
            return;
        }

        if (TimeController.isFastForwardActive()) {
            return;
        }

        if (waitingForBalls) {
            TimeController.fastForwardTime();
            for (int i = 0; i < launchedBalls.Count; i++) {
                launchedBalls[i].showMagnetTrail();
            }

            SingletonMono<SoundController>.instance.setAudioMixToFastForwardMode();
        }
    }

    /// <summary>
    /// Bombs are not counted in launchCount, so the turn is ended here after a one-second delay.
    /// </summary>
    public void bombBallDidExplode(Physics2DBall bombBall) {
        MenuController.clearToMain();

        returnBombToPool();

        AnimationHelper.playAfterDelay(this, 1.0f, () => {
            ballsDidComplete(0);
        });
    }

    private void ballDidGoHome(Physics2DBall ball) {
        returnBallToPool(ball);
    }

    /// <summary>
    /// If any balls are captured, this releases them and returns; the turn finishes on a later
    /// call, once their returns bring launchCount down to the captured count again.
    /// </summary>
    public void ballsDidComplete(int lastBounceCount) {
        if (!waitingForBalls) {
            return;
        }

        if (capturedBalls.Count > 0) {
            uncaptureBalls();
            return;
        }

        lastBallBounceCount = lastBounceCount;
        waitingForBalls = false;
        StartCoroutine(waitForEndOfTurn());
    }

    /// <summary>
    /// First polls every 0.1 s until the overseer allows the turn to end, then gives the
    /// character's first-down move up to about four more ticks.
    /// </summary>
    private IEnumerator waitForEndOfTurn() {
        while (!SingletonMono<PlaytimeOverseer>.instance.turnCanComplete()) {
            yield return waitForEndOfTurnDelay;
        }

        float countdown = 0.4f;
        while (piffleIsMovingToFirstDown && countdown > 0.0f) {
            countdown -= 0.1f;
            yield return waitForEndOfTurnDelay;
        }

        yield return waitForEndOfTurnDelay;
        moveToFirstBackPosition();
    }

    /************ pausing ***********/
    public void pauseLaunch(bool isPaused) {
        launchIsPaused = isPaused;
    }

    /// <summary>
    /// WaitForSeconds uses scaled time, so fast-forward also speeds up the throw rate. With 30
    /// balls the rate is 12 + 20 * 0.01 = 12.2 per second, about one ball every 0.082 s.
    /// </summary>
    private IEnumerator launchMachine() {
        ballGeo.SetActive(false);
        bombGeo.SetActive(false);

        ballsAreLaunching = true;
        launchIsPaused = false;
        launchedBalls.Clear();

        // ok here's where we do the fancy math rush for high counts
        float effectiveBPS = ballsPerSecond;
        if (ballInventory.Count > 10) {
            // just add a small amount per delta ball
            effectiveBPS += (ballInventory.Count - 10) * 0.01f;
            // and that means the ballsPerSecond can be too fast
            // and that's ok. lucky for us it doesn't break the game :)
        }

        WaitForSeconds wait = new WaitForSeconds(1.0f / effectiveBPS);

        int ballsToLaunch = ballInventory.Count;
        // In bomb mode this is zeroed after turnDidBegin has received the full count.
        launchCount = ballInventory.Count;
        capturedBalls.Clear();

        SingletonMono<PlaytimeOverseer>.instance.turnDidBegin(launchCount);

        if (bombMode) {
            launchBomb();
            launchCount = 0;
            yield return wait;
        }
        else {
            NotificationServer.instance.postNotification("BallsLaunchStarted");

            while (launchIndex < ballsToLaunch) {
                // While paused the loop still yields each tick, so the launch resumes where it
                // stopped.
                if (!launchIsPaused) {
                    launchBall(launchIndex++);
                    characterAnim.removeFollowBall();
                }
                yield return wait;
            }

            if (SingletonMono<PlaytimeOverseer>.instance.isTutorialLevel) {
                // Tutorial levels bring the magnet button in four seconds later than usual.
                SingletonMono<BottomBar>.instance.moveMagnetIn(EnvironmentController.floatForKey("impatient button move in delay", 0.0f) + 4.0f);
            }
            else {
                SingletonMono<BottomBar>.instance.moveMagnetIn(EnvironmentController.floatForKey("impatient button move in delay", 0.0f));
            }

            NotificationServer.instance.postNotification("AllBallsDidLaunch");
        }

        ballsAreLaunching = false;

        SoundController.stopLoopingEvent("EVENT_Ball_Ground_PrepThrow");

        // Runs for the rest of the turn as a fallback in case the balls never come back.
        StartCoroutine(stuckPiffleChecker());
    }

    /// <summary>
    /// Checks every 0.5 s. If no block has been hit for longer than
    /// waitTimeWithNoBlockDamageBeforeWeEndTurn, it returns every launched ball; those returns
    /// lower launchCount and can end the turn normally.
    /// </summary>
    private IEnumerator stuckPiffleChecker() {
        timeLastDamageHappened = Time.time;
        WaitForSeconds theWait = new WaitForSeconds(0.5f);

        while(waitingForBalls) {
           float timeSinceLastDamage = Time.time - timeLastDamageHappened;
           if (timeSinceLastDamage > waitTimeWithNoBlockDamageBeforeWeEndTurn) {
                MDebug.LogError(string.Format("[BallLauncher] It's been {0}secs since damage happened. Bringing back the balls!", timeSinceLastDamage));
                ballsAreLaunching = false;
                for (int i = launchedBalls.Count-1; i >= 0 ; i--) {
                    returnBallToPool(launchedBalls[i]);
                }
                break;
            }
            yield return theWait;
        }
    }

    /// <summary>
    /// Rotation is rebuilt from identity each frame, so the launcher always points at
    /// destinationLaunchAngle and never adds to the previous rotation.
    /// </summary>
    void Update() {
        if (thisTransform == null) {
            return ;
        }
        if (arrowPointer == null) {
            arrowPointer = FindObjectOfType<DottedArrowPointer>();
        }
        thisTransform.rotation = Quaternion.identity;
        thisTransform.Rotate(0.0f, 0.0f, destinationLaunchAngle);

        arrowPointer.calculateArrow();
    }

    public float launchAngle() {
        return destinationLaunchAngle;
    }

    /// <summary>
    /// Launches along this transform's up axis, which Update has rotated. A bomb is left out of
    /// launchedBalls, so returnBallToPool ignores it and it goes through returnBombToPool.
    /// </summary>
    private void launchBall(Physics2DBall theBall) {
        Vector3 launchDirection = thisTransform.TransformDirection(Vector3.up);
        theBall.launchFrom(thisTransform.position, launchDirection, launchVelocity, this);

        if (theBall.BallType != BallType.bomb) {
            launchedBalls.Add(theBall);
        }

        SingletonMono<PlaytimeOverseer>.instance.throwAnimation();

        SoundController.playSoundEvent("EVENT_Ball_Launch_" + theBall.BallTypeString);
    }

    /// <summary>
    /// The bomb is typed as a bomb just before launch, so a ball taken from the pool is converted.
    /// </summary>
    private void launchBomb() {
        NotificationServer.instance.postNotification("BallDidLaunch");
        NotificationServer.instance.postNotification("BombDidLaunch");
        SingletonMono<PlaytimeOverseer>.instance.throwAnimation();
        SingletonMono<PlaytimeOverseer>.instance.resetFollowBalls();

        if (theBomb == null) {
            theBomb = nextBall();
        }
        theBomb.BallType = BallType.bomb;
        launchBall(theBomb);
    }

    /// <summary>
    /// The sequence number is the inventory index, so balls are numbered in launch order.
    /// </summary>
    private void launchBall(int ballIndex) {
        ballsLaunched++;
        SingletonMono<PlaytimeOverseer>.instance.ballsLaunchedThisLevel++;

        NotificationServer.instance.postNotification("BallDidLaunch");

        Physics2DBall b = nextBall();
        b.launchSequence = ballIndex;
        b.BallType = ballInventory[ballIndex];

        launchBall(b);
    }

    /// <summary>
    /// Never fails: when the pool is empty it creates a new ball.
    /// </summary>
    private Physics2DBall nextBall() {
        if (poolQueue.Count > 0) {
            return poolQueue.Dequeue();
        }

        return createBall();
    }

    private Physics2DBall createBall() {
        GameObject go = Instantiate(standardBallPrefab.gameObject);
        return go.GetComponent<Physics2DBall>();
    }

    /**************** ball capture ***************/
    public void ballWasCaptured(Physics2DBall theBall) {
        capturedBalls.Add(theBall);

        // another double check, in case the capture happens after the ball gets to the bottom.
        checkForAllBallsReturned(theBall.bounceCount);
    }

    public void ballWasUncaptured(Physics2DBall theBall) {
        capturedBalls.Remove(theBall);
    }

    /// <summary>
    /// The immediate flag is passed along as the notification payload.
    /// </summary>
    public void uncaptureBalls(bool immediate = false) {
        NotificationServer.instance.postNotification("UncaptureAllBalls", immediate);
    }

    /// <summary>
    /// If the colliding object has no Physics2DBall, GetComponent returns null and returnBallToPool
    /// ignores it.
    /// </summary>
    public void returnToPool(Collision2D theCollision) {
        Physics2DBall theBall = theCollision.gameObject.GetComponent<Physics2DBall>();
        returnBallToPool(theBall);
    }

    public void returnBombToPool() {
        if (theBomb == null) {
            return ;
        }
        MDebug.LogOrange("returnBombToPool: " + launchedBalls.Count + " " + launchCount);

        theBomb.prepareToEnterPool();
        theBomb.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ignores null, already-returning and untracked balls, so each launched ball is counted back
    /// only once. The ball is parked in ballsWaitingToReturn and reaches the pool queue only at the
    /// end of the turn.
    /// </summary>
    public void returnBallToPool(Physics2DBall theBall) {
        if (theBall == null) {
            return ;
        }

        if (ballsWaitingToReturn.Contains(theBall)) {
            return ;
        }

        if (!launchedBalls.Contains(theBall)) {
            return;
        }
        ballsWaitingToReturn.Add(theBall);
        launchedBalls.Remove(theBall);

        SoundController.playSoundEvent("EVENT_Ball_Land_" + theBall.BallTypeString);

        // Checked before returnCount is incremented, so this runs once per turn.
        if (returnCount == 0) {
            firstBallDidReturn(theBall);
        }

        returnCount++;
        launchCount--;

        checkForAllBallsReturned(theBall.bounceCount);

        addFollowBallWithBall(theBall);
        theBall.goToThePool();
    }

    /// <summary>
    /// Equality with the captured count covers both a plain finish (0 == 0) and every remaining
    /// ball being captured.
    /// </summary>
    private void checkForAllBallsReturned(int lastBallBounceCount = 0){
        // another double check, in case the capture happens after the ball gets to the bottom.
        if (launchCount == capturedBalls.Count) {
            ballsDidComplete(lastBallBounceCount);
        }
    }

    /// <summary>
    /// Moves xSpot to the landing x and shows it. When the environment flag is on, the character's
    /// geometry slides there over 0.4 s, clamped to maxCharacterExtent and adjusted for the screen
    /// edge.
    /// </summary>
    private void firstBallDidReturn(Physics2DBall theBall) {
        firstBallBackPosition = theBall.transform.position;

        Vector3 xPos = xSpot.transform.position;
        xPos.x = firstBallBackPosition.x;
        xSpot.transform.position = xPos;
        xSpot.gameObject.SetActive(true);

        if (EnvironmentController.boolForKey("character moves at first down")) {
            Vector3 startPos = characterAnim.characterGeo.transform.position;
            Vector3 endPos = startPos;

            endPos.x = firstBallBackPosition.x;
            if (endPos.x > maxCharacterExtent) {
                endPos.x = maxCharacterExtent;
            }
            else if (endPos.x < -maxCharacterExtent) {
                endPos.x = -maxCharacterExtent;
            }
            endPos.x = characterAnim.adjustedXPositionForScreenEdge(endPos.x);

            piffleIsMovingToFirstDown = true;

            AnimationHelper.lerpMe(this, 0.4f, (lerpValue) => {
                characterAnim.characterGeo.transform.position = Vector3.Lerp(startPos, endPos, lerpValue);
            },
            () => {
                NotificationServer.instance.postNotification("CharacterDidMoveToFirstDown");
                piffleIsMovingToFirstDown = false;
            });
        }
    }

    /// <summary>
    /// True only during a turn when exactly one counted ball has not returned.
    /// </summary>
    public bool IsLastBall() {
        return (waitingForBalls && launchCount == 1);
    }

    public void cancelBombMode() {
        bombMode = false;

        ballGeo.SetActive(true);
        bombGeo.SetActive(false);
    }

    public void setBombMode() {
        bombMode = true;

        ballGeo.SetActive(false);
        bombGeo.SetActive(true);
    }

    /// <summary>
    /// xSpot stays visible through the next end of turn only.
    /// </summary>
    public void showXSpot() {
        dontHideXSpot = true;
        xSpot.gameObject.SetActive(true);
    }

    /// <summary>
    /// Restores normal time and audio, moves the character to the first-landing x clamped to
    /// maxCharacterExtent, reports the turn after the move, and returns this turn's balls to the
    /// pool queue.
    /// </summary>
    private void moveToFirstBackPosition() {
        TimeController.setTimeToNormal();
        SingletonMono<SoundController>.instance.setAudioMixToStandard();

        if (!bombMode) {
            characterAnim.lineUpBalls(firstBallBackPosition.x);
        }

        // move the button away
        SingletonMono<BottomBar>.instance.moveMagnetOut(0.0f);
        SingletonMono<PlaytimeOverseer>.instance.checkToDisablePauseButton();

        // and hide x spot so it doesn't come back again
        if (!dontHideXSpot) {
            xSpot.gameObject.SetActive(false);
        }
        dontHideXSpot = false;

        Vector3 startPosition = characterTransform.position;
        Vector3 endPosition = characterTransform.position;

        endPosition.x = firstBallBackPosition.x;
        if (endPosition.x > maxCharacterExtent) {
            endPosition.x = maxCharacterExtent;
        }
        else if (endPosition.x < -maxCharacterExtent) {
            endPosition.x = -maxCharacterExtent;
        }

        // In this branch the geometry has already slid in firstBallDidReturn, so the parent is
        // snapped to the target and the geometry's local x is zeroed, keeping the character where
        // it stands.
        if (EnvironmentController.boolForKey("character moves at first down")) {
            // make the character stay put
            characterAnim.prepareFollowsForMove();

            // xSpot's world position is saved and put back so the move leaves it where the first
            // ball landed.
            Vector3 backXSpot = xSpot.position;
            characterTransform.position = endPosition;
            Vector3 localGeoPos = characterAnim.characterGeo.transform.localPosition;
            localGeoPos.x = 0.0f;
            characterAnim.characterGeo.transform.localPosition = localGeoPos;

            characterAnim.checkCharacterScreenEdge();
            characterAnim.restoreFollowsAfterMove();
            xSpot.position = backXSpot;

            AnimationHelper.playAfterDelay(SingletonMono<AnimationHelper>.instance, 0.1f, () => {
                SingletonMono<PlaytimeOverseer>.instance.turnDidComplete(lastBallBounceCount);
                ballGeo.SetActive(true);
                if (!bombMode)
                    characterAnim.lineUpBalls(endPosition.x);
            });
        }
        else {
            // A player setting can override the landing x with the center play position.
            if (GameStateController.playerBoolForKey("lock_to_center", false)) {
                endPosition.x = centerPlayPosition.position.x;
            }
            // The fake inertia leans in the direction of travel.
            if (endPosition.x > startPosition.x) {
                fakeInertia.goRight(0.4f, 0.1f);
            }
            else {
                fakeInertia.goLeft(0.4f, 0.1f);
            }

            // move piffle to the proper position at the back
            AnimationHelper.lerpMe(SingletonMono<AnimationHelper>.instance, 0.5f, (lerpValue) => {
                characterTransform.position = Vector3.Lerp(startPosition, endPosition, lerpValue);
                characterAnim.checkCharacterScreenEdge();
            },
            () => {
                characterTransform.position = endPosition;
                SingletonMono<PlaytimeOverseer>.instance.turnDidComplete(lastBallBounceCount);
                ballGeo.SetActive(true);
                if (!bombMode)
                    characterAnim.lineUpBalls(endPosition.x);
            });
        }

        for (int i=0; i < ballsWaitingToReturn.Count; i++) {
            // A launchSequence of -1 marks a ball as no longer part of a launch.
            ballsWaitingToReturn[i].launchSequence = -1;
            poolQueue.Enqueue(ballsWaitingToReturn[i]);
        }
        ballsWaitingToReturn.Clear();

        if (!bombMode) {
            characterAnim.lineUpBalls(firstBallBackPosition.x);
        }

        // Cleared only after the branches above have read bombMode, so bomb mode lasts one turn.
        bombMode = false;

        SoundController.playSoundEvent("EVENT_Character_Move");
        SoundController.playSoundEvent("EVENT_Ball_Collect");
    }

    private void addFollowBallWithBall(Physics2DBall theBall) {
        characterAnim.addFollowBall(theBall, false, true);
    }

    /// <summary>
    /// Reuses the one template ball, kept inactive, to describe each new follow ball at the
    /// launcher's height and the given x. A super ball collected before any launch this level
    /// starts hidden.
    /// </summary>
    private void addFollowBallWithType(BallType theType, float xPosition) {
        if (templateBall == null) {
            templateBall = nextBall();
        }

        templateBall.gameObject.SetActive(false);

        templateBall.BallType = theType;
        Vector3 launchPosition = transform.position;
        launchPosition.x = xPosition;
        templateBall.transform.position = launchPosition;

        templateBall.applyBallType();
        bool startHidden = SingletonMono<PlaytimeOverseer>.instance.ballsLaunchedThisLevel <= 0 && theType == BallType.super;
        if (startHidden) {
            characterAnim.addFollowBall(templateBall, true, false);
        } else {
            characterAnim.addFollowBall(templateBall, false, false);
        }
    }
}

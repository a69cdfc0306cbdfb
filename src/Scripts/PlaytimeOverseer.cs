/*
 * Runs one level of a ball-launching block-breaking game from start to end, and persists the coin,
 * loadout-box and star counters through a GameStateList. After bootstrap has run once, a level is
 * prepared by a gameShouldClear overload, and gameShouldStart then deploys its first rows. Each
 * turn then moves through readyForNextThrow, turnDidBegin, the hit and destroy callbacks from
 * blocks, and turnDidComplete, which deploys more rows. The level ends through levelCompleted,
 * characterDiedEndLevel or forceLevelEnd. Turn counters feed the score multiplier and bonuses, and
 * other components learn of changes through NotificationServer posts.
 */
using System.Collections;
using System.Collections.Generic;
using InControl;
using UnityEngine;

/// <summary>
/// Singleton scene component. It implements IPauseable and registers itself in bootstrap, so it can
/// save its counters when the application pauses and check the rate-me reward when the application
/// returns.
/// </summary>
public sealed class PlaytimeOverseer : SingletonMono<PlaytimeOverseer>, IPauseable
{
	/// <summary>
	/// Key for the GameStateList that holds, in order, the coin, loadout-box and star counts.
	/// loadState reads them and saveState writes them.
	/// </summary>
	public const string gameStateKey = "pto";
	/// <summary>
	/// resetLevel(string) marks a special level as a tutorial when its ID starts with this prefix.
	/// </summary>
	const string tutorialLevelPrefix = "tutorial_";
	
	/// <summary>
	/// Makes bootstrap run only once. gameHasBooted reads it.
	/// </summary>
	bool hasBooted;
	Transform lowerCollector;
	Transform characterHolder;
	/// <summary>
	/// Starts true, so isPlaytimeOverseerStoppingDragInputEnable blocks drag input until
	/// resetLevel() sets it to false for a real level.
	/// </summary>
	public bool levelIsComplete { get; private set; } = true;
	/// <summary>
	/// Stays null until loadState runs from bootstrap. Until then saveState and clearState return
	/// without doing anything.
	/// </summary>
	GameStateList stateList;
	LevelMeta theLevel;
	string levelRevision = string.Empty;
	string levelMap = string.Empty;
	/// <summary>
	/// Column indices run from -(columnCount/2) to columnCount/2, so the default of 7 gives columns
	/// -3 to 3.
	/// </summary>
	public int columnCount = 7;
	/// <summary>
	/// Rows 1 to rowsInPlayfield-1 hold spawned blocks. Blocks below rowsInPlayfield-1 set the
	/// low-block warning, blocks below rowsInPlayfield-2 switch the music, and blocks below
	/// rowsInPlayfield itself hold back readyForNextThrow after an advance.
	/// </summary>
	public int rowsInPlayfield = 7;
	public float defaultDropSourceYOffset = -2f;
	int levelNumber = 1;
	/// <summary>
	/// Rows deployed by the first deploy of a level, and also the upper bound after a screen clear.
	/// rowAdvance is the count for every other turn.
	/// </summary>
	int startRowAdvance = 1;
	int rowAdvance = 1;
	int startBallCount = 1;
	string specialLevelID;
	/// <summary>
	/// Continue prices, indexed by continuesUsedThisLevel when the continue panel opens. Its length
	/// becomes maxContinues.
	/// </summary>
	List<int> continueCosts;
	public SidekickController sidekick;
	public bool enableSidekick;
	List<BoostType> startingBoosts = new List<BoostType>();

	float characterLowerEdgeYOffset;
	bool hadLowBlocksLastCheck;
	bool playingLowBlocksMusic;
    /// <summary>
    /// Polymorph projectiles fired this turn. turnDidComplete keeps delaying while any of them is
    /// still active in the hierarchy.
    /// </summary>
    List<Projectile> polymorphBullets = new List<Projectile>();
    /// <summary>
    /// Time.time of the last destroyed block. turnDidComplete waits until 0.5 seconds have passed
    /// since this value.
    /// </summary>
    float lastBlockDestroyedTime;
	/// <summary>
	/// Last cleared solid row count reported to the depth meter, so blockWasDestroyed only reports
	/// when the count changes.
	/// </summary>
	int lastRowClearCount;
	float lastBlockPolymorphTime;
	/// <summary>
	/// Time.time of the last counted row deploy. deployRows uses it to reject a second deploy that
	/// arrives within rowAdvanceTime.
	/// </summary>
	float lastRowDeployTime;
    /// <summary>
    /// Shared delay used by tryResetSleepTimeout, so each turn end does not allocate a new wait
    /// object.
    /// </summary>
    WaitForSeconds tryResetSleepTimeoutDelay = new WaitForSeconds(10f);

	[Header("Starting Boosts")]
	public Transform middleDrop;
	public Transform leftDrop;
	public Transform rightDrop;
	public Transform farLeftDrop;
	public Transform farRightDrop;
	
	/// <summary>
	/// Bounce count that turnDidComplete passes to resetTurn. lastBallBonus compares it against
	/// lastBallBonusMinBounce.
	/// </summary>
	int lastBallBounceCount;
	/// <summary>
	/// Loop flag for noValidHitsLeftChecker. resetTurn sets it to false, and the coroutine leaves
	/// its loop after its next wait.
	/// </summary>
	bool isCheckingIfNoValidHitsRemaining;
    public Queue<CalloutType> callouts = new Queue<CalloutType>();
	public Queue<AnimatedTutorialEvent> animatedTutorials = new Queue<AnimatedTutorialEvent>();
	/// <summary>
	/// Treasure items that are still falling. While the list has entries, drag input stays blocked
	/// and boost completion waits.
	/// </summary>
	List<TreasureItem> treasureInMotion = new List<TreasureItem>();
	/// <summary>
	/// Handle of the pending delayed retry of turnDidComplete. Each retry cancels the previous one,
	/// and blockWasDestroyed schedules its own end-of-turn call only while this is null.
	/// </summary>
	Coroutine delayedTurnDidCompleteCoroutine = null;
	const int TurnLoopCountErrorLimit = 15;
	/// <summary>
	/// Counts retries of turnDidComplete since the last finished turn. At TurnLoopCountErrorLimit
	/// or more, each further retry logs an error.
	/// </summary>
	int debugTurnDidCompleteLoopCount = 0;
	
	/// <summary>
	/// Row target for the level. It comes from rowsToStar for the level's maximum stars on numbered
	/// levels and from totalMovesForLevel on special levels. It feeds the depth meter and
	/// rowsUntilComplete.
	/// </summary>
	int totalRows ;
	
	public bool isTutorialLevel = false;
	public float endOfLevelSequenceTime = 3f;

	[Header("Magnet early show checks")]
	public float noValidHitsLoopTime = 1f;
	/// <summary>
	/// Counts down 0.5 every half second during a turn. A block hit resets it to 7, so about 7.5
	/// seconds without a hit trigger handleLoiteringBall.
	/// </summary>
	float loiterCountdown = 7f;
	bool checkForLoiteringBalls;
	WaitForSeconds loiteringBallCheckerDelay = new WaitForSeconds(.5f);

	//score & bonus state
	public int bounceCountBonusMultiplier = 6; //bonus is free points
	/// <summary>
	/// Baseline for effectiveBounceCountBonus, restored by transferTurnScore. bounceCountBonus
	/// needs more bounces than balls times the effective factor, so 10 balls at 6 need 61 bounces.
	/// </summary>
	public float bounceCountBonusFactor = 6f;
	public int comboBonusMinMultiplier = 3; //must be increasing by this amount to get a combo bonus
	public int greatShotBonusMultiplier = 7; //bonus is free points
	public float greatShotBonusFactor = .8f; //bonus if more than this percentage of blocks are cleared
	public int greatShotMinBlocks = 5;  //or more than this amount of blocks
	public int lastBallBonusMultiplier = 5; //bonus is free points from multiplier
	public int lastBallBonusMinBounce = 23; //must reach this bounce threshhold with last ball
	public int chainBoomBonusMultiplier = 2; //bonus is free points from multiplier
	public int depthLevelForScreenClear = 5; //number of rows pushed on to count as screen clear
	public int minBlocksForScreenClearMsg = 4; //must clear more than this amount of blocks for screen clear summary
	/// <summary>
	/// Rises by 3 each time bounceCountBonus is awarded and drops back to bounceCountBonusFactor at
	/// transferTurnScore. It has its default value of zero only until startLevel first transfers
	/// the turn score.
	/// </summary>
	float effectiveBounceCountBonus; //gets larger with each achieved bonus
	
	//block management state
	BallCountDisplay ballDisplay;
	/// <summary>
	/// Reset to 2.7 seconds each time a treasure item is registered. Update counts it down while
	/// gameplay is not paused, and turnCanComplete treats falling treasure as done once it goes
	/// below zero.
	/// </summary>
	float fallingTreasureCountdown;
    /// <summary>
    /// Set by blockWasHit and cleared at each loiter check, so any hit within the last half second
    /// resets the loiter countdown.
    /// </summary>
    bool blockWasHitLastCheck;
    /// <summary>
    /// Lets only one bonus or screen-clear message show at a time. turnDidBegin clears it, and
    /// checkForBonuses returns false while it is set.
    /// </summary>
    bool screenMessageShowing;
	/// <summary>
	/// When set, a screen clear pulls back all balls after 0.45 seconds. When not set, it shows the
	/// magnet early instead.
	/// </summary>
	public bool autoPullBackBallsAtScreenClear;
    /// <summary>
    /// While true, deployRows keeps advancing when presentRow returns false, without using up the
    /// requested count. A counted advance clears it, and resetLevel or a screen clear sets it
    /// again.
    /// </summary>
    bool checkForEmptyRows;
    /// <summary>
    /// Set by checkForScreenClear once no solid block is left on screen. The next turnDidComplete
    /// then deploys at most the configured maximum of rows, and rowsDidCompleteAdvance clears it.
    /// </summary>
    bool screenWasClearedForRowDeploy;
	int ballBounceCountThisTurn;
    /// <summary>
    /// Completion animator found lazily inside the TopBar's ObjectiveDisplay, then cached for later
    /// levels.
    /// </summary>
    SimpleAnimator objectiveComplete;
    public Transform effectParticleSource; //specific point we want the firework particle to play at

	public ProceduralLevelFactory levelBuilder { get; private set; }
	
    public CharacterAnimator characterAnimator { get; private set; }
    public BallLauncher characterBallLauncher { get; private set; }
    public BombThrower characterBombThrower { get; private set; }
	
    // Awarded by player throws
    public int coinCount { get; private set; }
    public int loadoutBoxCount { get; private set; }

    public int starCount { get; private set; }

	/// <summary>
	/// Stored in PlayerPrefs under its own key rather than in stateList, so clearState does not
	/// touch it. Both level-reset paths write it.
	/// </summary>
	public string mostRecentLevelPlayed
    {
        get
        {
			return PlayerPrefs.GetString("po_mrlp", string.Empty);
        }
		private set
        {
			PlayerPrefs.SetString("po_mrlp", value);
        }
    }

    // State of level play
    public int starsEarnedThisLevel { get; private set; }
	public int starsPreviouslyEarnedThisLevel { get; private set; }
    public int winStreak { get; private set; }
    public int loseStreak { get; private set; }
	public int scoreThisLevel { get; private set; }
    public int blocksDestroyedThisLevel { get; private set; }
    public int bombBlocksDestroyedThisLevel { get; set; }
    public int ballsLaunchedThisLevel { get; set; }
    public int ballsCollectedThisLevel { get; set; }
    public int ballCountAtTurnStart { get; private set; }
    public int blockCountAtTurnStart { get; private set; }
	public int scoreThisTurn { get; private set; }
	public int blocksDestroyedThisTurn { get; private set; }
	public int scoreMultiplierThisTurn { get; private set; }
	public int scoreBonusMultiplierThisTurn { get; private set; }
	public int damageMultiplierThisTurn { get; private set; }
    public int chainExplosionsThisTurn { get; set; }

	// Awarded by continue system
    public int maxContinues { get; private set; }
    public int continuesUsedThisLevel { get; private set; }

    /// <summary>
    /// Returns zero on the main map until the level number reaches the configured "continues
    /// available at level" value, unless a special level is playing. For example, with a threshold
    /// of 5, level 3 gets 0, while level 5 with 3 maximum continues and 1 used gets 2.
    /// </summary>
    int continuesRemainingInLevel 
	{
		get
        {
			if (LevelController.isMainMap(theLevel.mapId))
            {
                bool firstLevelUnlockedContinueButton = specialLevelID != null || theLevel.levelNumber >= EnvironmentController.intForKey("continues available at level", 0);
                if (!firstLevelUnlockedContinueButton) return 0;
			}

            return maxContinues - continuesUsedThisLevel;
        }
	}

    public bool hasBounceVision { get; private set; }

    public int objectiveTotalCount { get; private set; }
    public int objectiveCurrentCount { get; private set; }

	public static bool isReleaseBuild()
    {
        bool releaseBuild = true;
        return releaseBuild;
    }

	/// <summary>
	/// Fills only the references that are still null, so repeated calls are cheap. characterHolder
	/// is read from the ball launcher, so the launcher lookup must come first. A scene without a
	/// LowerEdgeCollector throws on the .transform access.
	/// </summary>
	void findRequiredObjects()
	{
		if (levelBuilder == null) levelBuilder = GetComponent<ProceduralLevelFactory>();
		if (characterAnimator == null) characterAnimator = FindObjectOfType<CharacterAnimator>();
		if (characterBallLauncher == null) characterBallLauncher = FindObjectOfType<BallLauncher>();
		if (characterBombThrower == null) characterBombThrower = FindObjectOfType<BombThrower>();
        if (lowerCollector == null) lowerCollector = FindObjectOfType<LowerEdgeCollector>().transform;
		if (characterHolder == null)  characterHolder = characterBallLauncher.characterTransform;
	}

	protected override void Awake()
	{
		base.Awake();
		findRequiredObjects();

	}

	//Initial boot from Overseer
	public void bootstrap()
	{
		// Later calls return at once. This keeps drag predicates, pause registration and
		// leaderboard setup from being added twice.
		if (hasBooted) return;

		// Loads the saved counters before anything below can read or save them.
		loadState();
		findRequiredObjects();
		levelBuilder.bootstrap();

		// assume we are at 0,0,0
		transform.position = Vector3.zero;

		//start music event loop after splash screen banner is being shown
		SingletonMono<SoundController>.instance.activateMusicEventQueue();

		// Registers the predicate that blocks drag input, and then turns drag input off until a
		// level readies a throw.
		DragInput.addStopDragEnableFunction(isPlaytimeOverseerStoppingDragInputEnable);
		DragInput.tryEnableDragInput(false);
		BlockNumberParent.showBlockNumbers(false);
		characterBallLauncher.bootstrap();

		// The launcher stays disabled until resetLevel() enables it for a level.
		characterBallLauncher.enabled = false;

        ApplicationPauseController.registerForPauses(this);

        // reset streaks
        winStreak = 0;
        loseStreak = 0;

		//shift CharacterH position to match the lower collector
		//same as the offset position of the bottom of the piffle sprite
		characterLowerEdgeYOffset = characterHolder.position.y - lowerCollector.position.y;

        //Set up leaderboard stuff
        LeaderboardController.instance.bootstrap();
		// The cost list's length sets how many continues a level allows.
		continueCosts = EnvironmentController.intListForKey("continue costs");
		maxContinues = continueCosts.Count;

		// Set only after every setup step has run, so gameHasBooted reports true only then.
		hasBooted = true;
	}

	public static bool gameHasBooted()
	{
		// Returns false when no instance exists, rather than throwing.
		var po = SingletonMono<PlaytimeOverseer>.instance;
		return po?.hasBooted ?? false;
	}

	/// <summary>
	/// Returns true while drag input must stay off: before or after a level, while a turn's loiter
	/// check runs, while treasure falls, or once the screen or objective is cleared outside a
	/// tutorial.
	/// </summary>
	bool isPlaytimeOverseerStoppingDragInputEnable()
	{
		if (levelIsComplete) return true;
		if (checkForLoiteringBalls) return true;
		if (treasureInMotion.Count > 0) return true;
		if ((allSolidBlocksOnScreenDestroyed() || hasObjectiveBeenCompleted()) && !isTutorialLevel) return true;
		return false;
	}

	public void prepareForPause()
	{
		// Outside tutorials, and only while a level is loaded, lets the close button handle the
		// pause. The counters are saved in every case.
		if (!isTutorialLevel && theLevel != null)
		{
            CloseButton.androidAppPause();
		}

		saveState();
	}
	
	public void appDidReturnFromPause()
	{
		// Grants the rate-me reward when the controller says it is due, on every return from
		// pause.
		if (SingletonMono<RateMeController>.instance.shouldRewardUser())
		{
			SingletonMono<RateMeController>.instance.rewardUser();
		}
	}
	
	//score & bonus methods
	public void updateScoreMultiplier()
	{
		scoreMultiplierThisTurn = 1;
		scoreMultiplierThisTurn += blocksDestroyedThisTurn - 1;
		scoreMultiplierThisTurn += scoreBonusMultiplierThisTurn;
		if (scoreMultiplierThisTurn < 1) scoreMultiplierThisTurn = 1;
		NotificationServer.instance.postNotification("ScoreBonusDidChange", scoreMultiplierThisTurn);
	}

    //Any time it does damage it's punchy score points
	public void awardScoreForThisTurn(int amount)
	{
		scoreThisTurn += amount;
	}

	public void awardScore(int amount)
	{
		scoreThisLevel += amount;
		NotificationServer.instance.postNotification("ScoreCountDidChange", scoreThisLevel);
	}
	
	/// <summary>
	/// Returns false and changes nothing when the balance is too low. Spending exactly the balance
	/// is allowed and leaves zero. On success the new balance is saved, posted and logged.
	/// </summary>
	public bool useCoins(int amount)
    {
        if(amount > coinCount)
            return false;
            
        coinCount-=amount;
		saveState();

        NotificationServer.instance.postNotification("CoinCountDidChange", coinCount);
		PiffleAnalyticsController.instance.logEventConsumableSpent("Coins", amount, coinCount);
        return true;
    }
	
	/// <summary>
	/// The paid flag only chooses the "paid" or "earned" label for the analytics event. The coins
	/// are added and saved the same way in both cases.
	/// </summary>
	public void awardCoins(int amount, bool paid, string source)
    {
        coinCount+=amount;
		saveState();

        NotificationServer.instance.postNotification("CoinCountDidChange", coinCount);
		PiffleAnalyticsController.instance.logEventConsumableAcquired("Coins", amount, coinCount, false, paid ? "paid" : "earned");
    }

    /// <summary>
    /// Same rule as useCoins, but posts no notification and logs no analytics event.
    /// </summary>
    public bool useStars(int amount)
    {
        if(amount > starCount)
            return false;
            
        starCount-=amount;
		saveState();
        return true;
    }

    /// <summary>
    /// Clamps to the configured "star chest max stars", whose default is 0. With a maximum of 20,
    /// setting 25 stores 20. If the key is missing, any positive value is stored as 0.
    /// </summary>
    public void setStars(int amount)
    {
        starCount=amount;
        
		int maxStars = EnvironmentController.intForKey("star chest max stars", 0);
        if( starCount >= maxStars)
        {
            starCount = maxStars;
        }
    
		saveState();
    }

    /// <summary>
    /// Adds to the balance and then applies the same cap as setStars. The source argument is not
    /// used for the count.
    /// </summary>
    public void awardStars(int amount, string source)
    {
        starCount+=amount;
        
		int maxStars = EnvironmentController.intForKey("star chest max stars", 0);
        if( starCount >= maxStars)
        {
            starCount = maxStars;
        }
    
		saveState();
    }
    
    /// <summary>
    /// Turns on bounce vision until the next resetLevel(). turnDidBegin then posts
    /// BounceVisionShotDidBegin for each shot.
    /// </summary>
    public void collectMegascope()
    {
        hasBounceVision = true;
        NotificationServer.instance.postNotification("ArrowModeDidChange");
        NotificationServer.instance.postNotification("LoadoutCountDidChange");
        characterAnimator.equipSunglassesAnimation();
    }

    /// <summary>
    /// Decrements the count without checking it, so callers must make sure a box is available
    /// first.
    /// </summary>
    public void useLoadoutBox()
    {
        loadoutBoxCount--;
		saveState();

        NotificationServer.instance.postNotification("LoadoutCountDidChange");
		PiffleAnalyticsController.instance.logEventConsumableSpent("LoadoutBox", 1, loadoutBoxCount);
    }

    public void awardLoadoutBox(int amount, bool paid = false)
    {
        loadoutBoxCount += amount;
		saveState();

        NotificationServer.instance.postNotification("LoadoutCountDidChange");
		PiffleAnalyticsController.instance.logEventConsumableAcquired("LoadoutBox", amount, loadoutBoxCount, false, paid ? "paid" : "earned");
    }

	// Generic state system calls
	void loadState()
	{
		stateList = new GameStateList(gameStateKey);

		coinCount = stateList.nextInt();
        loadoutBoxCount = stateList.nextInt();
        starCount = stateList.nextInt();
    }

	/// <summary>
	/// Removes the stored state and reloads it, so the counters take whatever nextInt gives for the
	/// emptied list.
	/// </summary>
	public void clearState()
	{
		if (stateList == null) return;
		stateList.removeFromState();
		loadState();
	}

	/// <summary>
	/// reset clears the list before pushing, so each save writes exactly three values, in the order
	/// loadState reads them.
	/// </summary>
	void saveState()
	{
		if (stateList == null) return;
		
		stateList.reset();

		stateList.pushState(coinCount);
		stateList.pushState(loadoutBoxCount);
        stateList.pushState(starCount);
		
		stateList.save();
	}

    /// <summary>
    /// Prepares a numbered level. The number, revision and map ID are stored before
    /// resetNumberedLevel looks up the level with them, and the screen-clear depth goes back to 5.
    /// </summary>
    public void gameShouldClear(int number, string revision = "", string mapID = "")
    {
		levelRevision = revision;
		levelMap = mapID;
        levelNumber = number;
		resetNumberedLevel();

		resetScreenClear();
    }

	/// <summary>
	/// Prepares a special or tutorial level by ID, and turns on the tutorial drag-input override.
	/// </summary>
	public void gameShouldClear(string levelID)
	{
		resetLevel(levelID);
		DragInput.overrideDragInputForTutorial(true);

		resetScreenClear();

	}

    public void gameShouldStart()
    {
	    // Starts the level on the next frame. The segment report below runs right away, with -1
	    // when no level is loaded.
	    AnimationHelper.playOnNextFrame(this, startLevel);

	    var currentLevel = -1;
	    if (theLevel != null) currentLevel = theLevel.levelNumber;
	    SegmentController.gameDidStart(currentLevel, specialLevelID);
    }

	void startLevel()
	{
        // they actually start with a life cost, so need to remove it again
		// this could be because they win
		LifeController.removeLife();
        
        // Clears tutorials left over from the previous level before this level's tutorials are
        // prepared.
        animatedTutorials.Clear();

        SingletonMono<TutorialController>.instance.prepareTutorials(theLevel);

       	if (specialLevelID == null)
        {
             PiffleAnalyticsController.instance.logEventLevelStart(theLevel.levelNumber, levelRevision, levelMap);
        }
        else
        {
			PiffleAnalyticsController.instance.logEventSpecialLevelStart(specialLevelID);
        }

        // Starts the sleep-timeout reset and stops any loiter check left from the previous level.
        resetTurn(0);
        
        //Procedurally generate the levels blocks
        //pass tiny seed value for daily seeded levels
        if (EventsController.isDailySeededLevel(theLevel))
        {
	        // Daily seeded levels pass TimeController.GetTodayInt() as the seed, so their layout
	        // depends only on that value.
	        levelBuilder.buildAllRows((ulong)TimeController.GetTodayInt());
        }
        else
        {
	        levelBuilder.buildAllRows();
        }
        
        
        // In clearAll mode the target is every solid block to come, plus one more for each jelly
        // whose secondary type is solid. For example, 20 listed blocks with 2 such jellies give
        // 22.
        if(theLevel.objectiveMode==LevelObjectiveMode.clearAll)
        {
            List<BlockLayout> solidBlocksToCome = levelBuilder.allSolidBlocksToCome();
            int solidBlockCount = solidBlocksToCome.Count;
			
			//Check if we should really add "jelly" blocks to the solid block count
			for(int i = 0; i < solidBlocksToCome.Count; i++)
            {
                BlockController comingBlock = solidBlocksToCome[i].controller;

				if(comingBlock.blockType == BlockType.jelly && BlockController.blockTypeIsSolid(comingBlock.secondaryBlockType))
					solidBlockCount++;
			}
			
            objectiveTotalCount = solidBlockCount;
            // Posts the current count, which is still zero, so the display picks up the new total.
            NotificationServer.instance.postNotification("ObjectiveCurrentCountChanged", objectiveCurrentCount);
        }
        
		if(EnvironmentController.boolForKey("showDebugButtons", false))
			levelBuilder.checkForDoubleUpBlocks();
        
        NotificationServer.instance.postNotification("SwapFrameSortingLayer", "Frames");
        // The first deploy uses startRowAdvance and ends in rowsDidCompleteAdvance, which readies
        // the first throw.
        deployRows(startRowAdvance); //initial deploy is done in one move
        // Zeroes all turn counters and sets the effective bounce bonus before the first turn.
        transferTurnScore();
    }

    public LevelMeta currentLevel() { return theLevel; }

    /// <summary>
    /// Maps the objective mode to the block type counted for it. Modes without a block type,
    /// clearAll among them, give BlockType.none. Polymorphing never targets this type.
    /// </summary>
    public BlockType objectiveBlockTypeForCurrentLevel()
    {
        if (theLevel.objectiveMode == LevelObjectiveMode.gems) return BlockType.gem;
		if (theLevel.objectiveMode == LevelObjectiveMode.pinatas) return BlockType.pinata;
        if (theLevel.objectiveMode == LevelObjectiveMode.pineapples) return BlockType.pineapple;
        if (theLevel.objectiveMode == LevelObjectiveMode.oozes) return BlockType.ooze;
        if (theLevel.objectiveMode == LevelObjectiveMode.painting) return BlockType.painting;
      
        return BlockType.none;
    }

    /// <summary>
    /// Only the gem and pineapple modes have a treasure type. Every other mode gives none.
    /// </summary>
    public BlockTreasureType objectiveBlockTreasureTypeForCurrentLevel()
    {
        if (theLevel.objectiveMode == LevelObjectiveMode.gems) return BlockTreasureType.gem;
        if (theLevel.objectiveMode == LevelObjectiveMode.pineapples) return BlockTreasureType.pineapple;
        
        return BlockTreasureType.none;
    }

    //makes things a little more readable in the console log
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
	public bool isPlayingSpecialLevel() { return !string.IsNullOrEmpty(specialLevelID); }

	public bool isPlayingThreeStageEventLevel() => EventsController.isThreeStageLevel(theLevel);
	
    /// <summary>
    /// Rows cleared so far, as counted by the level builder.
    /// </summary>
    public int lastRowAchieved() { return levelBuilder.clearedRowCount(); }

	/// <summary>
	/// The parameter takes the place of the field for the null and painting tests, but the counts
	/// come from this instance's objective fields. A null level, or a painting level, falls back to
	/// rows left.
	/// </summary>
	public int getObjectiveCountUntilComplete(LevelMeta theLevel)
	{
		if (theLevel != null)
		{
			if (theLevel.objectiveMode == LevelObjectiveMode.painting)
			{
				MDebug.LogError("[PlaytimeOverseer] Implement count tracking for painting objective - returning a rows for now");

				return rowsUntilComplete();
			}
			else
			{
				return objectiveTotalCount - objectiveCurrentCount;
			}
		}
		else
		{
			return rowsUntilComplete();
		}
	}

	/// <summary>
	/// Rows still needed to reach totalRows. For example, 30 target rows with 12 cleared give 18.
	/// </summary>
	int rowsUntilComplete()
	{
		int topRowAchieved = lastRowAchieved();
		int rowOfMaxAchievement = totalRows;
		return rowOfMaxAchievement - topRowAchieved;
	}
    
    /// <summary>
    /// Tries the special-level list first. A level found only by name is tagged with the reward
    /// "tutorial". If neither lookup finds the ID, the next access to theLevel throws.
    /// </summary>
    void resetLevel(string levelID)
    {
        theLevel = SingletonMono<LevelController>.instance.specialMetaWithID(levelID);
        if (theLevel == null)
        {
            theLevel = SingletonMono<LevelController>.instance.levelWithName(levelID);
            theLevel.reward = "tutorial";
        }
        

        mostRecentLevelPlayed = levelID;
        specialLevelID = levelID;
        
        levelBuilder.resetLevel(theLevel);
        SingletonMono<TopBar>.instance.scoreCounter.setLevelID(specialLevelID);
        
        // Special levels take their row target from the level's total moves, not from its star
        // thresholds.
        totalRows = SingletonMono<LevelController>.instance.totalMovesForLevel(theLevel);
        startBallCount = theLevel.startingBallCount;

		// Only this onboarding level reads the stored character count, and it raises
		// startBallCount only when the stored value is larger.
		if (levelID == "tutorial_onboarding_a")
        {
	        loadTutorialPiffleCount();
        }

		//Setup the initial console values
		SingletonMono<BottomBar>.instance.setDepthMeter(0, totalRows);

        startRowAdvance = theLevel.startRowAdvance;
        rowAdvance = theLevel.rowAdvance;
        MDebug.LogWhite("START ROW ADVANCE " +startRowAdvance);
        
        // Decides tutorial mode from the ID prefix. This switches off objective-by-clear
        // completion, music changes and win streaks.
        isTutorialLevel = specialLevelID.StartsWithFast(tutorialLevelPrefix);
        resetLevel();
    }

	void resetNumberedLevel()
	{
		// Looks the level up by number, revision and map, as stored by gameShouldClear.
		theLevel = SingletonMono<LevelController>.instance.levelWithNumber(levelNumber, levelRevision, levelMap);
		MDebug.LogOrange("LOAD LEVEL " + theLevel.compoundLevelID());
		
		//Check for an active event so we can replace the original world info with the event world info
		if (SingletonMono<EventsController>.instance.eventIsActive())
		{
			// While an event is active, the level's world is replaced by the event's world, so
			// music, ambient and event checks below use the event world.
			theLevel.world = SingletonMono<EventsController>.instance.currentEvent.world;
		}

		// Must have current level stored correctly
		// with level tracker ID
		mostRecentLevelPlayed = theLevel.compoundLevelID();
		
		// A null specialLevelID marks a numbered level. Analytics, stars, continues and objective
		// percent all branch on it.
		specialLevelID = null;

		// Sync display to level number
		SingletonMono<TopBar>.instance.scoreCounter.setLevelNumber(levelNumber, levelRevision, levelMap);
		
		// We will use this state query to override the
		// the construction of the current level
		levelBuilder.resetLevel(theLevel);

		isTutorialLevel = false;
		
		int totalStars = SingletonMono<LevelController>.instance.maxStarsForLevel(theLevel);
        
        // The row target is the row count needed for the level's maximum stars.
        totalRows = theLevel.rowsToStar(totalStars);
		//Setup the initial console values
		SingletonMono<BottomBar>.instance.setDepthMeter(0, totalRows);
		
        startRowAdvance = theLevel.startRowAdvance;
        rowAdvance = theLevel.rowAdvance;
		startBallCount = theLevel.startingBallCount;
		
		resetLevel();
	}

    /// <summary>
    /// Shared tail of both level resets. It restores the character, launcher, bomb thrower,
    /// treasure dropper, per-level counters and music, then posts LevelDidReset.
    /// </summary>
    void resetLevel()
    {
		BlockNumberParent.showBlockNumbers(true);
		if (characterAnimator == null)
		{
			characterAnimator = FindObjectOfType<CharacterAnimator>();
		}
		characterAnimator.reset();
		characterAnimator.piffleAnimationObjectActivator.removeAllOutfits();
		
		if (characterBallLauncher == null)
		{
			characterBallLauncher = FindObjectOfType<BallLauncher>();
		}
		// Gives the launcher the level's starting ball count and enables it. bootstrap left it
		// disabled.
		characterBallLauncher.resetLevel(startBallCount);
		characterBallLauncher.enabled = true;
		
		if (characterBombThrower == null)
		{
			characterBombThrower = FindObjectOfType<BombThrower>();
		}
		characterBombThrower.show(false);
		characterBombThrower.reset();

		SingletonMono<TreasureDropper>.instance.reset();
        starsEarnedThisLevel = 0;
        blocksDestroyedThisLevel = 0;
        bombBlocksDestroyedThisLevel = 0;
        ballsLaunchedThisLevel = 0;
        ballsCollectedThisLevel = 0;

		// Takes the objective target from the level data. In clearAll mode startLevel later
		// replaces it with a counted total.
		objectiveTotalCount = theLevel == null ? 0 : theLevel.objectiveCount;
        objectiveCurrentCount = 0;
        hasBounceVision = false;
		screenWasClearedForRowDeploy = false;

		// Clears a pause left from the previous level, since Update and pre-throw tutorials check
		// this flag.
		IsGameplayPaused = false;
        // Lets the first deploy of the level scroll past rows that presentRow reports false for.
        checkForEmptyRows = true;
		lowBlocks = false;
		NotificationServer.instance.postNotification("LowBlocksStateUpdated", lowBlocks);
		// From here drag input may be enabled, and levelCompleted can run once for this level.
		levelIsComplete = false;
        
        continuesUsedThisLevel = 0;

        isRowAdvanceAnimating = false;
		
		scoreThisLevel = 0;
		NotificationServer.instance.postNotification("ScoreCountDidChange", scoreThisLevel);

        NotificationServer.instance.postNotification("LoadoutCountDidChange");
        
        Vector3 collectorPosition = lowerCollector.position;
        lowerCollector.position = collectorPosition;

        Vector3 piffleNewPosition = characterHolder.position;
        // Places the character at the boot-time offset above the collector.
        piffleNewPosition.y = collectorPosition.y + characterLowerEdgeYOffset;
        characterHolder.position = piffleNewPosition;
        
        Vector3 piffleLunchPosition = characterBallLauncher.centerPlayPosition.position;
        // Moves the launcher's center play position to the same height, so throws start level with
        // the character.
        piffleLunchPosition.y = collectorPosition.y + characterLowerEdgeYOffset;
        characterBallLauncher.centerPlayPosition.position = piffleLunchPosition;

		characterAnimator.idleAnimation();
        playMusicAndAmbientForCurrentLevel();

		if (sidekick == null) sidekick = FindObjectOfType<SidekickController>();
		// Shows or hides the sidekick according to enableSidekick and puts it in idle mode. It is
		// found in the scene the first time it is needed.
		sidekick.gameObject.SetActive(enableSidekick);
		sidekick.switchMode(SidekickMode.idle);

		SingletonMono<DocBlockController>.instance.PrepareVisits(theLevel);
		NotificationServer.instance.postNotification("LevelDidReset");
    }

	public void resetStarsEarned()
	{
		starsEarnedThisLevel = 0;
		starsPreviouslyEarnedThisLevel = 0;
	}

	//use this to pause the game play (without the dialog panel)
	public void pauseGamePlay(bool paused)
	{
		MDebug.LogRed("PAUSE "+paused);
        // Pausing disables drag input and launching. Unpausing enables both again and assumes the
        // launcher exists.
        if (paused)
        {
			DragInput.tryEnableDragInput(false);

	        if (characterBallLauncher != null)
	        {
	            characterBallLauncher.pauseLaunch(true);
            }

			NotificationServer.instance.postNotification("GameplayShouldPause", true);
        }
        else
        {
			DragInput.tryEnableDragInput(true);

			NotificationServer.instance.postNotification("GameplayShouldPause", false);
			characterBallLauncher.pauseLaunch(false);
		}

		IsGameplayPaused = paused;
		
		// Falling treasure pauses too, and Update stops counting down fallingTreasureCountdown
		// while paused.
		for (int i = 0; i < treasureInMotion.Count; i++)
		{
			treasureInMotion[i].pauseFall(paused);
		}
	}

	public bool IsGameplayPaused { get; private set; }

	/// <summary>
	/// Spends one continue and restores the balls, then retreats three rows one after another. Drag
	/// input comes back only after the last retreat, through rowsDidCompleteRetreating.
	/// </summary>
	public void continueGame()
    {
        BlockNumberParent.showBlockNumbers(true);
    
		NotificationServer.instance.postNotification("LevelDidContinue");

        continuesUsedThisLevel++;

        characterAnimator.reset(true, false);
        characterAnimator.restoreBallsOnContinue();

        MenuController.clearToMain();
		removeRows(3);
		NotificationServer.instance.postNotification("SwapFrameSortingLayer", "Frames");
      
        SoundController.playSoundEvent("UI_Game_Rewind");
    }

	/// <summary>
	/// Ends a level early. It blocks input, pulls in balls, moves the pending turn score, then
	/// reports an exit and cleans up, in that order.
	/// </summary>
	public void forceLevelEnd()
    {
		levelIsComplete = true;
        characterBallLauncher.pullBackAllBallsImmediately();
		DragInput.tryEnableDragInput(false);

        // Moves the pending turn score first, so the exit report logs the full level score.
        transferTurnScore();
		LifeController.checkForOutOfHeartsFailure();

        // Brings back the level's own music if the low-block track is playing.
        if (playingLowBlocksMusic)
        {
            playMusicAndAmbientForCurrentLevel();
            playingLowBlocksMusic = false;
        }

        if (SingletonMono<EventsController>.instance.isInsideSpecialEvent(theLevel))
            SoundController.stopCompoundEvent(theLevel.world.ambientSoundEvent);

        // Any active event that is not a map event is unloaded. A three-stage event level also
        // loses its stage progress.
        if (SingletonMono<EventsController>.instance?.currentEvent != null
            && SingletonMono<EventsController>.instance.currentEvent.eventType != TimedEventType.map)
        {
	        if (isPlayingThreeStageEventLevel())
	        {
		        SingletonMono<EventsController>.instance.resetThreeStageEventLevelProgress();
	        }
            SingletonMono<EventsController>.instance.unloadActiveEvent();
        }
        
        MapPanel.switchToMapMain();
        MenuController.clearToMain();
        NotificationServer.instance.postNotification("LevelDidEnd");
        // An exit counts like a loss: the win streak resets and the lose streak grows.
        reportLevelExit();
        cleanUpAfterLevelClose();
    }

	/// <summary>
	/// Shows the continue panel, priced at the entry indexed by the continues used so far, while
	/// continues remain. For example, the first death uses entry 0 and the second uses entry 1,
	/// since continueGame increments the count. With no continues left, the level is failed.
	/// </summary>
	public void characterDiedEndLevel()
	{
		NotificationServer.instance.postNotification("turnDidComplete");
		transferTurnScore();

		BlockNumberParent.showBlockNumbers(false);
		
		if (playingLowBlocksMusic)
        {
            playMusicAndAmbientForCurrentLevel();
            playingLowBlocksMusic = false;
        }
        NotificationServer.instance.postNotification("CharacterDidDie");

		if (continuesRemainingInLevel > 0)
        {
			NotificationServer.instance.postNotification("ContinueWillShow");
            ContinuePanel.showContinuePanel(continueCosts[continuesUsedThisLevel]);
            DifficultyController.levelWasFailed();
            
        }
        else
        {
			levelWasNotContinued();
			LifeController.checkForOutOfHeartsFailure();
            DifficultyController.levelWasFailed();
        }
	}

	/// <summary>
	/// Marks the level complete so drag input stays blocked, then reports the failure and shows the
	/// game-over panel.
	/// </summary>
	public void levelWasNotContinued()
    {
		levelIsComplete = true;
		
		reportLevelFail();
        SegmentController.gameDidEnd();
        GameOverPanel.showGameOver();

        NotificationServer.instance.postNotification("LevelDidEnd");
    }

    void playMusicAndAmbientForCurrentLevel()
    {
        // Tutorials keep whatever music is playing. With no level loaded, music is faded out and
        // the ambient sound stops.
        if ( isTutorialLevel ) return;

	    if (theLevel == null)
	    {
            SingletonMono<SoundController>.instance.crossfadeToMusic(string.Empty, 0f);
		    SingletonMono<SoundController>.instance.stopAmbient();
		    
		    return;
	    }

        // Both configuration flags default to false. Then music is faded to nothing and the
        // ambient sound is stopped, not started.
        if (EnvironmentController.boolForKey("play world music in level", false))
        {
            SingletonMono<SoundController>.instance.crossfadeToMusic(theLevel.world.musicSoundEvent);
        }
        else
        {
            SingletonMono<SoundController>.instance.crossfadeToMusic(string.Empty);
        }

        if (EnvironmentController.boolForKey("play world ambient in level", false))
        {
            SingletonMono<SoundController>.instance.stopAmbient();
            SoundController.playCompoundEvent(theLevel.world.ambientSoundEvent);
        }
        else
        {
            SingletonMono<SoundController>.instance.stopAmbient();
        }
    }

    /// <summary>
    /// Success path for special levels. It gives back the life taken at start, reports the result
    /// and shows the success panel without going through the map.
    /// </summary>
    void specialLevelSuccess()
	{
		NotificationServer.instance.postNotification("turnDidComplete");
        LifeController.addLife();

        reportLevelSuccess();
        SingletonMono<LevelController>.instance.playerCompletedSpecialLevel(specialLevelID);
        DifficultyController.levelWasCompleted();

        BlockNumberParent.showBlockNumbers(false);

        processSpecialReward();
        SegmentController.gameDidEnd();
        NotificationServer.instance.postNotification("LevelDidEnd");
	}

	void processSpecialReward()
    {
		GameSuccessPanel.showGameSuccess(false);
	}

    /// <summary>
    /// Success path for numbered levels. It gives back the life, reports, switches to the map view
    /// and posts ProceduralLevelCompleted.
    /// </summary>
    public void levelSuccess()
    {
		NotificationServer.instance.postNotification("turnDidComplete");
        LifeController.addLife();
		
        reportLevelSuccess();
        DifficultyController.levelWasCompleted();

        MapPanel.switchToMapMain();
        BottomBar.enableBottomButtons(false);
        
        SegmentController.gameDidEnd();

        NotificationServer.instance.postNotification("ProceduralLevelCompleted");
        NotificationServer.instance.postNotification("LevelDidEnd");
    }

    /// <summary>
    /// Works out the stars newly earned. Three-stage event levels count every star for the score.
    /// Daily challenge and daily seeded levels give none, and a daily seeded completion is
    /// recorded. Other levels give the total minus the stars earned before. For example, 3 now
    /// after 1 before awards 2. A lower result gives a negative or zero value, and nothing is
    /// awarded.
    /// </summary>
    public void reportLevelSuccess()
    {
		starsEarnedThisLevel = 0;
        
		if (specialLevelID == null)
		{
			int totalStarsEarned = SingletonMono<LevelController>.instance.starsForScoreOnLevel(theLevel, scoreThisLevel, true);
			if (isPlayingThreeStageEventLevel())
			{
				starsEarnedThisLevel = totalStarsEarned;
				// star system is set up to work for this difficulty stage according to
				// how much stars they need for the level right now, not lifetime archived stats
			}
			else if (EventsController.isDailyChallengeLevel(theLevel))
			{
				starsEarnedThisLevel = 0;
			}
			else if (EventsController.isDailySeededLevel(theLevel))
			{
				starsEarnedThisLevel = 0;
				SingletonMono<EventsController>.instance.markTodaysDailySeededAsComplete();
			}
			else
			{
                starsPreviouslyEarnedThisLevel = SingletonMono<LevelController>.instance.totalStarsEarnedOnLevel(theLevel.levelNumber, theLevel.mapId);
                starsEarnedThisLevel = totalStarsEarned - starsPreviouslyEarnedThisLevel;
            }

            if (starsEarnedThisLevel > 0)
            {
                awardStars(starsEarnedThisLevel, theLevel.levelID);
            }

            SingletonMono<LevelController>.instance.levelWasCompleted(currentLevel(), scoreThisLevel);
	        PiffleAnalyticsController.instance.logEventLevelConclude(theLevel.levelNumber, "W", scoreThisLevel, totalStarsEarned, levelRevision, levelMap);
        }
        else
        {
            SingletonMono<LevelController>.instance.playerCompletedSpecialLevel(specialLevelID);
            PiffleAnalyticsController.instance.logEventSpecialLevelConclude(specialLevelID, "W", scoreThisLevel);
        }

		// The first level won while onboarding can show unlocks the first-level tutorial lock.
		// rowsDidCompleteAdvance checks that lock before ending a turn early on a cleared level.
		if (OnboardingV3Panel.canShowOnboardingV3() && GameStateController.itemIsLocked(GameStateLocks.firstLevelTutorialComplete)) {
			GameStateController.unlockItem(GameStateLocks.firstLevelTutorialComplete);	
		}
		
        // Tutorials leave the win and lose streaks unchanged.
        if (!isTutorialLevel)
        {
            winStreak++;
            loseStreak = 0;
        }
    }

    public void reportLevelFail()
	{
		if (specialLevelID == null)
        {
			PiffleAnalyticsController.instance.logEventLevelConclude(theLevel.levelNumber, "L", scoreThisLevel, 0, levelRevision, levelMap);
        }
        else
        {
            PiffleAnalyticsController.instance.logEventSpecialLevelConclude(specialLevelID, "L", scoreThisLevel);
        }

		// Any failure puts the player in the failed-at-least-one-level segment.
		SegmentController.setPlayerInSegment(PlayerSegment.hasFailedAtLeastOneLevel);
        
		winStreak = 0;
		loseStreak++;
	}

	public void reportLevelExit()
	{
		if (specialLevelID == null)
		{
			// Reports level number 0 when no level is loaded, since an exit can happen outside a
			// level.
			PiffleAnalyticsController.instance.logEventLevelConclude(theLevel == null ? 0 : theLevel.levelNumber, "X", scoreThisLevel, 0, levelRevision, levelMap);
		}
		else
		{
			PiffleAnalyticsController.instance.logEventSpecialLevelConclude(specialLevelID, "X", scoreThisLevel);
		}
        
		winStreak = 0;
		loseStreak++;
	}
	
	
    public void aimAnimation()
    {
		characterAnimator.aimAnimation();
		characterAnimator.animateFollowBalls(true);
    }
    
    /// <summary>
    /// Refreshes the low-block state first, so the character's low-bricks pose is current when the
    /// aim pose ends.
    /// </summary>
    public void cancelAimAnimation()
    {
		checkLowBlocks();
		characterAnimator.aimAnimation(false);
		resetFollowBalls();
    }

    public void throwAnimation()
    {
		characterAnimator.throwAnimation();
    }
    
    public void resetFollowBalls()
    {
        characterAnimator.animateFollowBalls(false);
    }

    public int depthThisLevel() { return levelBuilder.rowsPresented; }
    public int activeBlockCount() { return levelBuilder.activeBlockCount(); }
    int activeSolidBlockCount() { return levelBuilder.activeSolidBlockCount(); }

    /// <summary>
    /// Starts a turn. It sets the multiplier from the turn's counters, records the ball and block
    /// counts that the bounce and great-shot bonuses compare against, and starts both in-turn
    /// checkers.
    /// </summary>
    public void turnDidBegin(int ballLaunchCount)
	{
        updateScoreMultiplier();
        ballCountAtTurnStart = ballLaunchCount;
        blockCountAtTurnStart = activeBlockCount();
        // Allows one bonus message again for this turn.
        screenMessageShowing = false;
		DragInput.tryEnableDragInput(false); // reenabled at veriour points of loop

        startCheckingForLoiteringBalls();
		StartCoroutine(noValidHitsLeftChecker());
		
		// Keeps the screen awake while balls are in flight. resetTurn starts tryResetSleepTimeout,
		// which restores the system setting 10 seconds after the turn ends.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		StopCoroutine(tryResetSleepTimeout());
        BottomBar.enableBottomButtons(false);

        if (hasBounceVision)
            NotificationServer.instance.postNotification("BounceVisionShotDidBegin");
        
        NotificationServer.instance.postNotification("LoadoutCountDidChange");
    }

    /// <summary>
    /// Waits the shared 10-second delay, then gives screen sleep back to the system setting.
    /// </summary>
    IEnumerator tryResetSleepTimeout()
    {
        yield return tryResetSleepTimeoutDelay;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

	/// <summary>
	/// Final step of removeRows. It lets the player aim again and makes the pause button usable.
	/// </summary>
	void rowsDidCompleteRetreating()
	{
		DragInput.tryEnableDragInput(true);
        TopBar.setPauseInteractiveState(true);
    }

	/// <summary>
	/// Retreats count rows one after another by calling itself from each completion. For example, 3
	/// retreats, then calls removeRows(2), then removeRows(1), and the last retreat hands over to
	/// rowsDidCompleteRetreating. A count of zero returns at once.
	/// </summary>
	public void removeRows(int count)
	{
		if (count == 0) return;
	
		DragInput.tryEnableDragInput(false);
		if (count == 1)
        {
            retreatAllRows(rowsDidCompleteRetreating);
        }
        else
        {
            retreatAllRows(() => { removeRows(count-1); });
        }
	}

	/// <summary>
	/// Moves every row back by one step, over rowAdvanceTime. Only after the animation finishes are
	/// the top row removed and the completion called.
	/// </summary>
	void retreatAllRows(System.Action completion)
	{
        levelBuilder.prepareAdvance(-1);
		AnimationHelper.lerpMe(this, levelBuilder.rowAdvanceTime, 
			(lerpValue) =>
			{
                levelBuilder.advance(lerpValue);
			},
			() =>
			{
				levelBuilder.finishAdvance(-1);
				levelBuilder.removeTopRow();
				completion?.Invoke();
			});
	}

	//Deploy rows Must use the non queue method
	public void deployRows(int count)
    {
		// When powerups hold the advance, or no rows are requested, the advance is treated as
		// finished right away.
		var skipAdvance = SingletonMono<PowerupController>.instance.arePowerupsPausingRowAdvance(count);

		if (skipAdvance)
        {
            rowsDidCompleteAdvance();
            return;
        }

		if (count == 0)
        {
			rowsDidCompleteAdvance();
			return;
		}

		float rowAdvanceTime = levelBuilder.rowAdvanceTime;
		float timeSinceLastDeploy = Time.time - lastRowDeployTime;
		// A second deploy that comes within rowAdvanceTime of the last one is dropped without
		// completing. For example, with a 0.4-second advance time, a call 0.2 seconds later only
		// logs.
		if (timeSinceLastDeploy <= rowAdvanceTime) //some powerups are "depth" checks so they are again called. This happens when two powerups are called in the same turn
		{
			MDebug.LogError($"[PlaytimeOverseer] it has only been {timeSinceLastDeploy}secs since last deploy so skipping. Row count attempted = {count}. Current level = {levelNumber}.");
			return;
		}

		// Asks the builder for the next row, and records the deploy time for the debounce above.
		var removedRow = levelBuilder.presentRow();
		lastRowDeployTime = Time.time;

		if (isTutorialLevel)
        {
	        // Tutorials treat every row as counted, so they never scroll past rows without using
	        // up count.
	        removedRow = true;
        }
		// A false result from presentRow while checkForEmptyRows is set advances again with the
		// same count. So such rows are passed over without spending the turn's advance.
		if (!removedRow && checkForEmptyRows)
		{
            advanceAllRows(rowAdvanceTime, () => 
            {
                deployRows(count);
            });
        }
		else
		{
            // After the first counted row, rows are no longer passed over for the rest of this
            // deploy chain.
            checkForEmptyRows = false;
            if (count == 1)
            {
                advanceAllRows(rowAdvanceTime, rowsDidCompleteAdvance);
            }
            else
            {
                advanceAllRows(rowAdvanceTime,() => 
                {
                    deployRows(count-1);
                });
            }
		}
    }
   
   
    public void win()
	{
    }

    /// <summary>
    /// Ends a turn. It retries after a delay while destruction or polymorph effects are still
    /// settling, then checks for completion and deploys the next rows.
    /// </summary>
    public void turnDidComplete(int lastBounceCount)
	{
		//make sure we delay turn end if we are waiting on a ball activation
		
		debugTurnDidCompleteLoopCount++;
		// Cancels any earlier retry, so only one delayed turnDidComplete is ever pending.
		if(delayedTurnDidCompleteCoroutine!=null)
		{
			StopCoroutine(delayedTurnDidCompleteCoroutine);
			delayedTurnDidCompleteCoroutine = null;
		}
        
        //Wait to the end of the turn if actively destroying a block
		//There is about a 1/2 second between the smallest effect animation of blocks (which are part of the turn state)
        float timeSinceBlockDestroyed = Mathf.Abs(Time.time - lastBlockDestroyedTime);
        // Waits until half a second has passed since the last block was destroyed. For example,
        // 0.2 seconds after a kill, the retry comes about 0.31 seconds later.
        if (timeSinceBlockDestroyed < 0.5f)
        {
            float remainingTime = Mathf.Max(0.5f - timeSinceBlockDestroyed + 0.01f, 0.01f);
			delayedTurnDidCompleteCoroutine = AnimationHelper.playAfterDelay(this, remainingTime, () => { turnDidComplete(lastBounceCount); });
			
			if(debugTurnDidCompleteLoopCount>=TurnLoopCountErrorLimit)
				MDebug.LogError($"[PlaytimeOverseer] We are waiting on the time since the last block was destroyed. End of turn loop count {TurnLoopCountErrorLimit}");
            return;
        }

		//also pending polymorph state reset
        float timeSincePolymorph = Mathf.Abs(Time.time - lastBlockPolymorphTime);
         // Retries every half second while a polymorph happened under half a second ago, or any
         // polymorph projectile is still active.
         if (timeSincePolymorph < 0.5f || (polymorphBullets.Count > 0 && polymorphBullets.Exists(bullet => {return bullet.gameObject.activeInHierarchy; })))
        {
			float remainingTime = 0.5f;

			delayedTurnDidCompleteCoroutine = AnimationHelper.playAfterDelay(this, remainingTime, () => { turnDidComplete(lastBounceCount); });

			if(debugTurnDidCompleteLoopCount>=TurnLoopCountErrorLimit)
				MDebug.LogError($"[PlaytimeOverseer] We are waiting on the polymorph bullets to clean up and changeover events to finish. End of turn loop count {TurnLoopCountErrorLimit}");
            return;
        }

		//If we got past the delay loop then reset loop count
		debugTurnDidCompleteLoopCount = 0;
        polymorphBullets.Clear();


        // Stops the in-turn checkers and stores the last bounce count before any bonus check reads
        // it.
        resetTurn(lastBounceCount);

        // A completed objective ends the level here, so no rows are deployed after the win.
        if (hasObjectiveBeenCompleted())
        {
			levelCompleted();
            return;
		}

        if (screenWasClearedForRowDeploy)
        {
	        // After a screen clear, the deploy is the smaller of the configured maximum (default
	        // 3) and startRowAdvance. For example, a start advance of 5 with a maximum of 3
	        // deploys 3.
	        int maxAdvance = EnvironmentController.intForKey("max row advance after clear screen", 3);
	        
	        if (maxAdvance < startRowAdvance)
	        {
		        deployRows(maxAdvance);
	        }
	        else
	        {
		        deployRows(startRowAdvance);
	        }
        }
        else
        {
			deployRows(rowAdvance);
        }

        // Bonuses are checked after the deploy starts. Their score is moved half a second later,
        // or 1.5 seconds later when a bonus applied.
        showEndOfTurnBonuses();
	}

    public void checkToDisablePauseButton()
    {
        //Player passed complete level barrier. Need to disable the pause button at this point
		if (!levelIsComplete && lowBlocks)
		{
            TopBar.setPauseInteractiveState(false);
		}
    }

    /// <summary>
    /// A non-clearAll objective is met once its count reaches the target. Every mode also counts as
    /// complete once no solid block remains and all rows have been shown. Tutorials never complete
    /// that way.
    /// </summary>
    bool hasObjectiveBeenCompleted()
    {
        if (theLevel == null) return false;
        if (theLevel.objectiveMode != LevelObjectiveMode.clearAll && objectiveCurrentCount >= objectiveTotalCount) return true;
        return allSolidBlocksInLevelDestroyed();
    }

    void levelCompleted()
    {
        // Guards against running twice, since both turnDidComplete and delayed end-of-turn calls
        // can reach it.
        if (levelIsComplete) return;
        
		levelIsComplete = true;

		//Destroy the remaining enemy blocks - this was causing some false win false loses
        List<BlockLayout> remainingBlocks = levelBuilder.allActiveBlocks();
        for (int index = 0; index < remainingBlocks.Count; index++)
        {
            // Blows up every block still on screen with bomb damage, so no leftover block affects
            // the result.
            remainingBlocks[index].controller.bombDamage(false, "BLOCK_bomb_explosion_secondary");
        }

		// Applies any bonus multiplier without showing a message, before the final score transfer
		// below.
		checkForBonuses(false);
		
		// Tutorials play their own effect and store the character count for the onboarding level.
		// Other levels play the objective-complete animation.
		if (isTutorialLevel)
        {
			playEndOfTutorialEffect();
			storeTutorialPiffleCount();
        }
        else
        {
            playObjectiveCompleteAnimation();
        }

        DragInput.tryEnableDragInput(false);
        BottomBar.showGameButtons(false);
        transferTurnScore();

        // The victory animation starts after 0.15 seconds, and 2.5 seconds after that the success
        // panel or the skip sequence follows. Special levels skip the victory animation.
        AnimationHelper.playAfterDelay(this, 0.15f, () =>
        {
            //play victory animation independent of bonuses and sounds
            if(!isPlayingSpecialLevel())
            {
                playEndOfLevelVictory();
            }

            AnimationHelper.playAfterDelay(this, 2.5f, () =>
            {
                if (isPlayingSpecialLevel())
                {
                    specialLevelSuccess();
                }
                else
                {
                    GameOverSkipSequence.showGameOverSkipSequence(true, endOfLevelSequenceTime);
                }
            });
        });
        
        NotificationServer.instance.postNotification("TurnOnAdditionalCompletedLevelEffects");
        
        // Logs a mismatch between the counts for diagnosis only. Completion has already happened.
        if(objectiveCurrentCount != objectiveTotalCount)
            MDebug.LogError($"[PlaytimeOverseer] Level {theLevel.levelID} finished with a objectiveCurrentCount value of '{objectiveCurrentCount}' not matching the objectiveTotalCount value of '{objectiveTotalCount}. Also rowsUntilComplete = {rowsUntilComplete()} totalRows = {totalRows}'");
    }

	/// <summary>
	/// Saves the current ball count so loadTutorialPiffleCount can carry it into the onboarding
	/// level.
	/// </summary>
	public void storeTutorialPiffleCount()
	{
		int currentPiffleCount = characterBallLauncher.currentBallCount();
		PlayerPrefs.SetInt("tutorialPiffleCount", currentPiffleCount);
	}

	/// <summary>
	/// The stored value only ever raises the starting count. A missing key reads as 0 and changes
	/// nothing.
	/// </summary>
	public void loadTutorialPiffleCount()
	{
		int storedNumber = PlayerPrefs.GetInt("tutorialPiffleCount", 0);

		//We will only update the current amount if we stored line more than
		//the current initial amount
		if (storedNumber > startBallCount)
		{
			startBallCount = storedNumber;
		}
	}
	
	void showEndOfTurnBonuses()
    {
        // Waits half a second before moving the turn score, or a full 1.5 seconds when a bonus
        // message may be showing.
        float totalDelay = 0.5f;
		if (checkForBonuses(true))
        {
            totalDelay += 1.0f;
        }
        
        AnimationHelper.playAfterDelay(this, totalDelay, () => { transferTurnScore(); });
    }

	/// <summary>
	/// Stops the loiter and no-valid-hits checkers through their flags, and starts the
	/// sleep-timeout restore.
	/// </summary>
	void resetTurn(int lastBounceCount)
	{
        // delay sleep timeout to when the piffle animation has finally wound down
        StartCoroutine(tryResetSleepTimeout());
		
        lastBallBounceCount = lastBounceCount;
        endCheckForLoiteringBalls();
        isCheckingIfNoValidHitsRemaining = false;
	}

	/// <summary>
	/// Adds to the turn's damage multiplier and posts it. transferTurnScore sets it back to zero.
	/// </summary>
	public void addDamageMultiplier(int amount)
    {
        damageMultiplierThisTurn += amount;
        NotificationServer.instance.postNotification("DamageBonusDidChange", damageMultiplierThisTurn);
    }

    /// <summary>
    /// The multiplier is recomputed at once, so the bonus shows in the score multiplier right away.
    /// </summary>
    public void addBonusMultiplier(int amount)
    {
        scoreBonusMultiplierThisTurn+=amount;
        updateScoreMultiplier();
    }

    /// <summary>
    /// Moves the turn score into the level score as score times multiplier. For example, 120 points
    /// at 4 adds 480. Afterwards every per-turn counter is zero, but the multiplier keeps its value
    /// until updateScoreMultiplier runs again.
    /// </summary>
    void transferTurnScore()
    {
        int scoreToTransfer = scoreThisTurn * scoreMultiplierThisTurn;
		NotificationServer.instance.postNotification("ScoreThisTurnDidChange", scoreToTransfer);
		awardScore(scoreToTransfer);
		scoreBonusMultiplierThisTurn = 0;
		blocksDestroyedThisTurn = 0;
		damageMultiplierThisTurn = 0;
		scoreThisTurn = 0;
		chainExplosionsThisTurn = 0;
		ballBounceCountThisTurn = 0;
		// Sets the bounce bonus threshold back to its baseline for the next turn.
		effectiveBounceCountBonus = bounceCountBonusFactor;

		NotificationServer.instance.postNotification("DamageBonusDidChange", damageMultiplierThisTurn);
	}

    /// <summary>
    /// Finds the ball count display once, then plays its pop when it exists. The ball is added to
    /// the launcher either way.
    /// </summary>
    public void awardNewBall(BallType ballType, float xPosition)
    {
		if (ballDisplay == null)
		{
			ballDisplay = FindObjectOfType<BallCountDisplay>();
		}
		
		if (ballDisplay != null)
		{
			ballDisplay.boingPop();
		}
		
		characterBallLauncher.addBall(ballType, xPosition);
        characterAnimator.newBallAnimation();
	}

    public bool allBlocksOnScreenDestroyed()
    {
        return activeBlockCount()==0;
    }

    /// <summary>
    /// True only when the screen is empty and every row of the level has been presented.
    /// </summary>
    public bool allBlocksInLevelDestroyed()
    {
        return activeBlockCount()==0 && levelBuilder.allRowsHaveBeenPresented();
    }

    public bool allSolidBlocksOnScreenDestroyed()
    {
        return activeSolidBlockCount()==0;
    }

    /// <summary>
    /// Tutorials never report this, so the clear-based completion never fires in them.
    /// </summary>
    public bool allSolidBlocksInLevelDestroyed()
    {
        if (isTutorialLevel) return false;
        return activeSolidBlockCount()==0 && levelBuilder.allRowsHaveBeenPresented();
    }

    public bool hasNothrownABallThisLevel()
    {
        return ballsLaunchedThisLevel <= 0;
    }

	/// <summary>
	/// Runs once a deploy finishes. It updates the depth meter and then hands control, in priority
	/// order, to level completion, starting boosts, pre-throw tutorials, a visit, or straight to
	/// the next throw.
	/// </summary>
	void rowsDidCompleteAdvance()
	{
        screenWasClearedForRowDeploy = false;

	    //It might be possible to advance rows that are empty (guru pills), so checkif there really is any solid blocks left after advancing
	    SingletonMono<BottomBar>.instance.incrementDepthMeter(levelBuilder.clearedSolidRowCount());
	    
	    NotificationServer.instance.postNotification("turnDidComplete"); //this tells check states like empty rows
	    
		if (EnvironmentController.boolForKey("showDebugButtons", false))
        {
            levelBuilder.checkForDoubleUpBlocks();
        }
	    
	    // Ends the turn at once when the level is cleared, but only after the first-level tutorial
	    // lock has been unlocked.
	    if (allSolidBlocksInLevelDestroyed() && GameStateController.itemIsUnlocked(GameStateLocks.firstLevelTutorialComplete))
	    {
		    turnDidComplete(0);
		    return;
	    }
	    
		// When a solid block is below rowsInPlayfield, nothing further is done here, so input is
		// not turned back on.
		if (!levelBuilder.hasSolidBlocksBelowRow(rowsInPlayfield)) //if last row not visible
		{
            if (checkForBoosterActivations()) return;
            if (checkForPreThrowTutorials()) return;

			// A visit that starts takes readyForNextThrow as its completion. Otherwise the next
			// throw is readied directly.
			if (SingletonMono<DocBlockController>.instance.tryVisit(!allSolidBlocksOnScreenDestroyed(), readyForNextThrow)) return;
	        readyForNextThrow();
        }
	}

	/// <summary>
	/// Each newly falling item restarts the 2.7-second countdown.
	/// </summary>
	public void registerFallingTreasure(TreasureItem item)
	{
		treasureInMotion.Add(item);	
		fallingTreasureCountdown = 2.7f;
	}
	
	public void deregisterFallingTreasure(TreasureItem item)
	{
		treasureInMotion.Remove(item);
		// Drag input comes back as soon as the last falling item is removed.
		if (treasureInMotion.Count == 0)
		{
			DragInput.tryEnableDragInput(true);
		}
	}

	public void Update()
	{
		// A paused game freezes the treasure countdown.
		if (IsGameplayPaused) return;

		if (fallingTreasureCountdown > 0)
		{
			fallingTreasureCountdown -= Time.deltaTime;
		}
	}

	/// <summary>
	/// A turn can end when nothing is falling, or when the treasure countdown has run past zero
	/// even though items are still listed.
	/// </summary>
	public bool turnCanComplete()
    {
        if (treasureInMotion.Count == 0) return true;
        if (fallingTreasureCountdown < 0) return true;

        return false;
    }

    /// <summary>
    /// True while a forward row advance animation is running. Set on each lerp step and cleared at
    /// completion.
    /// </summary>
    public bool isRowAdvanceAnimating = false;
    
    //When playing the regular rows this method is called as an animation update
    //Passed to the animation system as a completion
    public void advanceAllRows(float advanceTime, System.Action rowCompletion)
	{
        // prepareAdvance must run before the low-block check and the lerp, since the lerp steps
        // depend on its state.
        levelBuilder.prepareAdvance(1); //resets state for the animation
        checkLowBlocks();

		if (lowBlocks)
        {
        	advanceTime = levelBuilder.finalRowAdvanceTime;
	        System.Action checkForPiffleDeath = () =>
            {
	            characterAnimator.playDeath();
            };

        	levelBuilder.advanceLastRow(advanceTime, checkForPiffleDeath);
        	// A low-block advance also starts the lose skip sequence and hides block numbers.
        	GameOverSkipSequence.showGameOverSkipSequence(false, endOfLevelSequenceTime);
            BlockNumberParent.showBlockNumbers(false);
        }

        AnimationHelper.lerpMe(this, advanceTime, 
			(lerpValue) =>
			{
                isRowAdvanceAnimating = true;
                levelBuilder.advance(lerpValue);
            },
			() =>
			{
                isRowAdvanceAnimating = false;
                levelBuilder.finishAdvance();
                rowCompletion();
            });

        // The advance sound plays only once more than one row has been presented.
        if (depthThisLevel() > 1) SoundController.playSoundEvent("EVENT_Blocks_Advance");
    }

    /// <summary>
    /// Only callouts not yet unlocked are queued. The same callout can be queued twice, and
    /// checkForPreThrowTutorials checks the unlock again when it dequeues.
    /// </summary>
    public void queueCallout(CalloutType theCallout)
    {
        if (!SingletonMono<NarrativeController>.instance.calloutUnlocked(theCallout))
        {
            callouts.Enqueue(theCallout);
        }
    }
	
	/// <summary>
	/// Queues at most one tutorial per call. It checks each on-screen block first for an on-screen
	/// tutorial and then, if the block has been launched at, for a survive tutorial. It runs only
	/// when the queue is empty.
	/// </summary>
	void populatePreThrowAnimatedTutorials()
	{
		if (animatedTutorials.Count == 0 && SingletonMono<TutorialController>.instance.hasTutorials())
		{
			List<BlockLayout> activeBlocks = levelBuilder.allActiveBlocks();
			for (int i = 0; i < activeBlocks.Count; i++)
			{
				//check if we have any tutorial specifically for this block & what's on screen
				AnimatedTutorialEvent activeTutorialEvent = SingletonMono<TutorialController>.instance.findTutorial(activeBlocks[i].controller,
					AnimatedTutorialTrigger.onscreen);
				if (activeTutorialEvent != null)
				{
					animatedTutorials.Enqueue(activeTutorialEvent);
					break;
				}
				//check if the block has been launched at, but is still on screen
				if (activeBlocks[i].controller.ballLaunchesObserved > 0)
				{
					AnimatedTutorialEvent survivalTutorial = SingletonMono<TutorialController>.instance.findTutorial(activeBlocks[i].controller,
						AnimatedTutorialTrigger.survive);
					if (survivalTutorial != null)
					{
						animatedTutorials.Enqueue(survivalTutorial);
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Shows a damage tutorial only when none is queued, the level is still running and a tutorial
	/// exists for that block. Gameplay is paused first, and readyForNextThrow is the highlight's
	/// callback.
	/// </summary>
	void checkForDamageTutorials(BlockController blockWhatTookDamage)
	{
		if (SingletonMono<TutorialController>.instance.hasTutorials())
		{
			if (animatedTutorials.Count == 0)
			{
				if (!levelIsComplete)
				{
					if (blockWhatTookDamage != null)
					{
						AnimatedTutorialEvent damageTutorial = SingletonMono<TutorialController>.instance.findTutorial(
							blockWhatTookDamage, AnimatedTutorialTrigger.damaged);
						if (damageTutorial != null)
						{
							//pause game play and put the documentation on screen (with the animation)
							pauseGamePlay(true);
							PlayfieldHighlightPanel.ShowHighlight(damageTutorial, readyForNextThrow);
						}
					}
				}
			}	
		}	
	}

	/// <summary>
	/// Same gates as checkForDamageTutorials, but with the destroy trigger. It runs after every
	/// destroyed or vanished block.
	/// </summary>
	void checkForDestroyTutorials(BlockController destroyedBlock)
	{
		if (SingletonMono<TutorialController>.instance.hasTutorials())
		{
			if (animatedTutorials.Count == 0)
			{
				if (!levelIsComplete)
				{
					if (destroyedBlock != null)
					{
						AnimatedTutorialEvent damageTutorial = SingletonMono<TutorialController>.instance.findTutorial(
							destroyedBlock, AnimatedTutorialTrigger.destroy);
						if (damageTutorial != null)
						{
							pauseGamePlay(true);
							PlayfieldHighlightPanel.ShowHighlight(damageTutorial, readyForNextThrow);
						}
					}
				}
			}	
		}	
	}
	
    /// <summary>
    /// BoostType.none is ignored, so it never takes up a drop point.
    /// </summary>
    public void addStartBoost(BoostType theBoostType)
    {
        if(theBoostType != BoostType.none)
		    startingBoosts.Add(theBoostType);
    }
    
    public void clearStartingBoosts()
    {
        startingBoosts.Clear();
    }

    /// <summary>
    /// Activates every starting boost at its drop point, with the list index as the delay. Then,
    /// after 2 seconds and once no treasure is falling, it continues with
    /// boosterActivationComplete. More than three boosts are logged and dropped.
    /// </summary>
    bool checkForBoosterActivations()
    {
        int count = startingBoosts.Count;
        if(count == 0) return false;
        Queue<Transform> drops = new Queue<Transform>();
        if(count==1) drops.Enqueue(middleDrop);
        else if(count==2)
        {
            drops.Enqueue(leftDrop);
            drops.Enqueue(rightDrop);
        }
        else if(count==3)
        {
            drops.Enqueue(farLeftDrop);
            drops.Enqueue(middleDrop);
            drops.Enqueue(farRightDrop);
        }
        else
        {
            MDebug.LogError($"[PlaytimeOverseer] Received a weird number of starting boosts = {count}. Starting boosts list: {SystemHelper.listToString(startingBoosts)}");
            startingBoosts.Clear();
            return false;
        }

        if (drops.Count != startingBoosts.Count)
        {
            MDebug.LogError($"[PlaytimeOverseer] Error: mismatch in number mismatch drop targets [{drops.Count}] and start boosts selected [{count}]!");
        }

        for (int i = 0; i < count; i++)
        {
	        var next = drops.Dequeue();
	        var delay = i;
	        SingletonMono<PowerupController>.instance.activateBoost( startingBoosts[i], next, delay);
        }

        SoundController.playSoundEvent("UI_Boost_Start_Pop");
		characterAnimator.showHappy(1);

		// The list is cleared at once, so a later rowsDidCompleteAdvance does not activate the
		// boosts again.
		clearStartingBoosts();
        AnimationHelper.playAfterDelay(this, 2f, () => 
        {
				AnimationHelper.playWhenTrue(this, () => treasureInMotion.Count == 0,() =>
				{
					boosterActivationComplete();
				});
        });
        return true;
    }

    void boosterActivationComplete()
    {
        if (checkForPreThrowTutorials()) return;
        readyForNextThrow();
    }

    /// <summary>
    /// Shows at most one item: a queued animated tutorial first, otherwise the next callout. It
    /// returns false while paused, and a dequeued callout that is already unlocked is dropped and
    /// gives false.
    /// </summary>
    bool checkForPreThrowTutorials()
    {
        if (IsGameplayPaused) return false;
        
        populatePreThrowAnimatedTutorials();
        if (animatedTutorials.Count > 0)
        {
	        AnimatedTutorialEvent tutorial = animatedTutorials.Dequeue();
        	//pause game play and put the documentation on screen (with the animation)
        	PlayfieldHighlightPanel.ShowHighlight(tutorial, readyForNextThrow);
        	return true;
        }
 
        if (callouts.Count > 0)
        {
            CalloutType callout = callouts.Dequeue();
            if (!SingletonMono<NarrativeController>.instance.calloutUnlocked(callout))
            {
				//1. give player powerup
				//2. show the tutorial for showing the item
				//3. on acceptance of item usage bring up highlight panel again to the item
				//4. on completion go back to the throw
                string powerupID = callout.ToString();
                PowerupMeta theUnlock = SingletonMono<PowerupController>.instance.getPowerup(powerupID, false);
                BuyPowerupPanel.showFreeItemPanel(theUnlock.powerupId, "tutorial", theUnlock.initialCount, () =>
                {
                    // The free-item callback marks the powerup as seen and saves it, unlocks the
                    // callout, highlights its button and readies the next throw, in that order.
                    theUnlock.hasSeenTutorial = true; //so we never show this panel or add the powerup again
					SingletonMono<PowerupController>.instance.saveState();
                    SingletonMono<NarrativeController>.instance.unlockCallout(callout);
                    showMaskForPowerupButton(callout);
                    readyForNextThrow();
                });
                return true;
            }
        }

        return false;
    }

    public void showMaskForPowerupButton(CalloutType calloutType)
    {
	    // Callouts without a matching powerup ID show no highlight.
	    var powerupId = PowerupController.powerupIDForCallout(calloutType);
        if (!string.IsNullOrEmpty(powerupId))
        {
	        var target = BottomBar.getPowerupButton(powerupId);
	        var title = LocalizationController.stringForKey("tutorialv3_press_" + powerupId);
	        
            PlayfieldHighlightPanel.highlightElementWithArrow(target.GetComponent<RectTransform>(), title, HighlightInfoPlacement.above);
	        SoundController.playSoundEvent("UI_PlayfieldHighlightShow");
        }
    }

    /// <summary>
    /// Start point of each throw. Drag input is enabled only when no callouts are pending, so a
    /// queued callout can still be shown first.
    /// </summary>
    public void readyForNextThrow()
	{
        //Take the piffle character and get him ready for next throw  = START SIGNAL POINT
        //Will go through main character controller to activate balls
        polymorphBullets.Clear();
		// Clearing the retry counter here keeps the turnDidComplete error log from counting across
		// turns.
		debugTurnDidCompleteLoopCount = 0;
		
		if (callouts.Count == 0) DragInput.tryEnableDragInput(true);
		TopBar.setPauseInteractiveState(true);

		checkLowBlocks();
	}

    public bool lowBlocks { get; private set; }
    
    //Calls character animator low block methods
    //Low blocks can be called by lane rotation, row deploy & row retreat movements
    void checkLowBlocks()
    {
		if (characterAnimator == null)
        {
			characterAnimator = FindObjectOfType<CharacterAnimator>();
		}

        lowBlocks = levelBuilder.hasSolidBlocksBelowRow(rowsInPlayfield - 1);
		characterAnimator.lowBricks(lowBlocks);

		if (lowBlocks != hadLowBlocksLastCheck)
		{
			NotificationServer.instance.postNotification("LowBlocksStateUpdated", lowBlocks);
		}

		// The warning sound starts only on a rise from not-low to low, and its loop stops only on
		// the fall back.
		if (lowBlocks && !hadLowBlocksLastCheck)
		{
			if (SoundController.isSoundEventLooping("EVENT_Low_Block_Warning"))
			{
				SoundController.playLoopingEvent("EVENT_Low_Block_Warning", "EVENT_Low_Block_Warning_loop");
			}
			else
			{
				SoundController.playSoundEvent("EVENT_Low_Block_Warning");
			}
		}
		else if (!lowBlocks && hadLowBlocksLastCheck)
		{
			if (SoundController.isSoundEventLooping("EVENT_Low_Block_Warning"))
			{
				SoundController.stopLoopingEvent("EVENT_Low_Block_Warning_loop");
			}
		}

		hadLowBlocksLastCheck = lowBlocks;

		// This check is independent of lowBlocks. With 7 playfield rows, the music threshold is
		// row 5 and the warning threshold is row 6.
		bool lowestBlocks = levelBuilder.hasSolidBlocksBelowRow(rowsInPlayfield - 2);

		if (lowestBlocks && !playingLowBlocksMusic)
		{
           SingletonMono<SoundController>.instance.crossfadeToMusic("MUSIC_Low_Block_Loop"); 
            playingLowBlocksMusic = true;
		}
		else if (!lowestBlocks && playingLowBlocksMusic)
		{
			playMusicAndAmbientForCurrentLevel();
			playingLowBlocksMusic = false;
        }
    }

    //Notification from balls after collisions
	//Blocks will post damage amounts to the score when hit - these are scaled at the end of the turn
    public void blockWasHit(int damage, BlockController blockWhatTookDamage = null)
    {
        awardScoreForThisTurn(damage);
        blockWasHitLastCheck = true;

        if (damage > 0 && blockWhatTookDamage != null)
        {
            checkForDamageTutorials(blockWhatTookDamage);
        }
    }

	void resetLoiterCountdown()
	{
		loiterCountdown = 7f;
	}

	void startCheckingForLoiteringBalls()
	{
		StartCoroutine(loiteringBallChecker());
	}

	/// <summary>
	/// Clearing the flag makes the running checker leave its loop at its next half-second tick.
	/// </summary>
	void endCheckForLoiteringBalls()
	{
		checkForLoiteringBalls = false;
		StopCoroutine(loiteringBallChecker());
	}
	
	/// <summary>
	/// Every half second the countdown drops by 0.5, and any hit since the last tick resets it to
	/// 7. When it goes below zero, balls are told to gain gravity and the countdown starts again.
	/// </summary>
	IEnumerator loiteringBallChecker()
	{
		checkForLoiteringBalls = true;
		resetLoiterCountdown();

		while (checkForLoiteringBalls)
		{
			yield return loiteringBallCheckerDelay;
			
			loiterCountdown -= .5f;

            if (blockWasHitLastCheck)
			{
				resetLoiterCountdown();
			}

			if (loiterCountdown < 0)
			{
				handleLoiteringBall();
				resetLoiterCountdown();
			}
		
			blockWasHitLastCheck = false;
		}
	}
	
	//Would like to replace this with logic that checks for a ball trapped in a top box or center line
	//top row has a more effecient algorythm
	void handleLoiteringBall()
	{
		NotificationServer.instance.postNotification("BallsShouldIncreaseGravity");
	}

	/// <summary>
	/// Asks the launcher, once every noValidHitsLoopTime seconds, whether all balls are moving away
	/// from the first row position. The wait is built once per run, so a changed interval applies
	/// from the next turn.
	/// </summary>
	IEnumerator noValidHitsLeftChecker()
	{
		isCheckingIfNoValidHitsRemaining = true;

		WaitForSeconds wait = new WaitForSeconds(noValidHitsLoopTime);

		while (isCheckingIfNoValidHitsRemaining)
		{
			float firstEmptyRowPos = levelBuilder.firstRowWorldPosition().y;
			characterBallLauncher.checkBallsAllMovingAway(firstEmptyRowPos);

			yield return wait;
		}
	}
	
	//ball should post that the block is gone and then it will do cleanup, score calculations, path calcs, etc.
	public void blockDidVanish(BlockController theblock)
	{
        levelBuilder.returnToPool(theblock.gameObject, true);
        checkForScreenClear();
		checkLowBlocks();
		
		checkForDestroyTutorials(theblock);
    }

	public void popSmallScoreBonus(Transform source)
	{
		BlockNumberParent.popSmallBonus("bonus_score", "bonus_score_amount", scoreMultiplierThisTurn, source);
	}

	public void popBigScoreBonus(Transform source)
	{
		BlockNumberParent.popSmallBonus("bonus_score", "bonus_score_amount", scoreMultiplierThisTurn, source);
	}
	
	/// <summary>
	/// Returns the free cells among the cell below, to the right, to the left and above, in that
	/// order, inside rows 1 to rowsInPlayfield-1 and columns -(columnCount/2) to columnCount/2.
	/// With the defaults that is rows 1 to 6 and columns -3 to 3.
	/// </summary>
	public List<Vector2i> findEmptySpotsAroundPosition(int x, int y)
	{
		int minRow = 1; //Only create blocks in the playfield - not the top row or in front of the user
		int maxRow = rowsInPlayfield - 1; //Block creating blocks should always last row of the playfield
		int leftColumn = -(columnCount / 2);
		int rightColumn = columnCount / 2;
		
		Vector2i bottomPosition = new Vector2i(x, y-1);
		Vector2i rightPosition = new Vector2i(x+1, y);
		Vector2i leftPosition = new Vector2i(x-1, y);
		Vector2i topPosition = new Vector2i(x, y+1);

		List<Vector2i> emptySquares = new List<Vector2i>(4);

		if (bottomPosition.y >= minRow && bottomPosition.y <= maxRow)
		{
			if (!levelBuilder.doesPositionContainBlock(bottomPosition))
			{
				emptySquares.Add(bottomPosition);
			}
		}

		if (rightPosition.x <= rightColumn && rightPosition.y <= maxRow)
		{
			if (!levelBuilder.doesPositionContainBlock(rightPosition))
			{
				emptySquares.Add(rightPosition);
			}
		}

		if (leftPosition.x >= leftColumn && leftPosition.y <= maxRow)
		{
			if (!levelBuilder.doesPositionContainBlock(leftPosition))
			{
				emptySquares.Add(leftPosition);
			}
		}

		if (topPosition.y <= maxRow)
		{
			if (!levelBuilder.doesPositionContainBlock(topPosition))
			{
				emptySquares.Add(topPosition);
			}
		}
        
		return emptySquares;
	}

    /// <summary>
    /// Scans every cell in the same bounds as findEmptySpotsAroundPosition, column by column, and
    /// returns the unoccupied ones.
    /// </summary>
    public List<Vector2i> allEmptySpots()
    {
        int minRow = 1; //Only create blocks in the playfield - not the top row or in front of the user
		int maxRow = rowsInPlayfield - 1; //Block creating blocks should always last row of the playfield
		int leftColumn = -(columnCount / 2);
		int rightColumn = columnCount / 2;
        
        List<Vector2i> emptySquares = new List<Vector2i>();

        for (int col = leftColumn; col <= rightColumn; col++)
        {
            for (int row = minRow; row <= maxRow; row++)
            {
                Vector2i location = new Vector2i(col, row);
		        if (!levelBuilder.doesPositionContainBlock(location))
		        {
			        emptySquares.Add(location);
		        }
            }
        }
        
        return emptySquares;
    }

	//Grow block is only looking for random blocks - does not factor in if the source block is a compound block
	//This could be easily done by checking the secondarytype == compoundtype - which happens fast enough to allow real time aggregation
	public void growOozeFrom(BlockController controller)
	{
		BlockLayout layout = controller.layout;
		int rowInPlayfield = layout.rowInPlayfield;
        int columnSpawnedIn = layout.columnSpawnedIn;
        
        
        if (rowInPlayfield <= 1)
        {
	        return;
        }

		List<Vector2i> emptySquares = findEmptySpotsAroundPosition(columnSpawnedIn, rowInPlayfield);
        if (emptySquares.Count == 0) return;
		
		Vector2i targetEmptySquare = emptySquares.PickRandom();

		Vector2i offset = new Vector2i(targetEmptySquare.x - columnSpawnedIn, (targetEmptySquare.y - rowInPlayfield) * -1);
        var animator = controller.myBlockAnimator as BlockFaceOoze; // get more specific type that has needed method visibility
        animator.OsmosisAnimation.SetMyDirection(offset); 

        
        BlockController newBlock = levelBuilder.insertBlockAt(BlockType.ooze, BlockTreasureType.none, controller.currentHitPoints/2, rowInPlayfield, columnSpawnedIn, targetEmptySquare.y, targetEmptySquare.x, controller);
        SoundController.playSoundEvent("EVENT_Block_Spread_ooze");
        
        // Transforms are synced by hand when auto sync is off, so the new block's collider is in
        // place before balls hit it.
        if (!Physics2D.autoSyncTransforms) Physics2D.SyncTransforms(); //we forced off physics source update for performance
		
        if (theLevel == null) return;
        // The new ooze raises the objective target only in clearAll or oozes mode.
        if(newBlock != null)
            if (theLevel.objectiveMode==LevelObjectiveMode.clearAll || theLevel.objectiveMode==LevelObjectiveMode.oozes)
	            checkForChangeToObjectiveTotalCount(BlockType.ooze, 1);
    }

    /// <summary>
    /// Only a sinkhole that has a collision delegate moves its exit. The old exit is cleaned up and
    /// a new one is placed in a random free cell. Nothing changes when no cell is free.
    /// </summary>
    public void updateSinkholeExit(BlockController controller)
    {
        if (controller.blockType != BlockType.sinkHole) return;
        if (controller.collisionDelegate == null) return;
        
        List<Vector2i> emptySquares = allEmptySpots();
		if (emptySquares.Count > 0)
		{
			SinkholeCollisionDelegate sinkhole = controller.collisionDelegate as SinkholeCollisionDelegate;
			Vector2i targetEmptySquare = emptySquares.PickRandom();
			sinkhole.cleanupExitBlock();
			sinkhole.exitBlock = levelBuilder.instantInsertBlockAt(BlockType.sinkHoleExit, 1, targetEmptySquare.y, targetEmptySquare.x, false);
		}
    }
    /// <summary>
    /// Releases the jelly's secondary block in the same cell, with its starting hit points and
    /// angle. If the cell is taken, the objective target drops by one, so the count does not wait
    /// on a block that never appears.
    /// </summary>
    public void jellyBlockDestroyed(BlockController controller)
    {
        if(controller.secondaryBlockType!=BlockType.none)
        {
	        float angle = controller.secondaryBlockAngle;

	        int rowInPlayfield = controller.layout.rowInPlayfield;
	        int columnSpawnedIn = controller.layout.columnSpawnedIn;
	        float distance = 0.5f;
            if (!levelBuilder.doesPositionContainBlock(columnSpawnedIn, rowInPlayfield, distance))
            {
                BlockController newBlock = levelBuilder.instantInsertBlockAt(controller.secondaryBlockType, controller.startingHitPoints, rowInPlayfield, columnSpawnedIn);
                newBlock.setBlockAngle(false, angle);
            }
            else
            {
                checkForChangeToObjectiveTotalCount(controller.secondaryBlockType,-1);
            }
        }
    }

	/// <summary>
	/// Spawns a scatter piece in every free neighbour cell, with one fifth of the starting hit
	/// points and at least 1 (12 gives 2, and 3 gives 1). Each piece is angled by direction: 90
	/// degrees left, -90 right, 0 below, 180 above.
	/// </summary>
	public void scatterBlockDestroyed(BlockController controller)
    {
        BlockLayout layout = controller.layout;
        int rowInPlayfield = layout.rowInPlayfield;
        int columnSpawnedIn = layout.columnSpawnedIn;

        List<Vector2i> emptySquares = findEmptySpotsAroundPosition(columnSpawnedIn, rowInPlayfield);
        if (emptySquares.Count == 0) return;

        int newHitPoints = controller.startingHitPoints / 5;
        newHitPoints = Mathf.Max(newHitPoints, 1);
        int newBlocksInserted = 0;

        for (int index = 0; index < emptySquares.Count; index++)
        {
	        Vector2i emptySquare = emptySquares[index];
	        BlockController newBlock = levelBuilder.insertBlockAt(BlockType.scatterPiece, BlockTreasureType.none,
		        newHitPoints, rowInPlayfield,
		        columnSpawnedIn, emptySquare.y, emptySquare.x, controller);
	        if (newBlock != null)
	        {
		        if (emptySquare.x < columnSpawnedIn)
		        {
			        newBlock.setBlockAngle(false, 90.0f);
		        }
		        else if (emptySquare.x > columnSpawnedIn)
		        {
			        newBlock.setBlockAngle(false, -90.0f);
		        }
		        else if (emptySquare.y < rowInPlayfield)
		        {
			        newBlock.setBlockAngle(false, 0.0f);
		        }
		        else if (emptySquare.y > rowInPlayfield)
		        {
			        newBlock.setBlockAngle(false, 180.0f);
		        }

		        newBlocksInserted++;
	        }
        }
        
        if (!Physics2D.autoSyncTransforms) Physics2D.SyncTransforms();
        // The objective target rises once, by the number of pieces actually inserted.
        if (newBlocksInserted > 0) checkForChangeToObjectiveTotalCount(BlockType.scatterPiece,newBlocksInserted);
    }

    /// <summary>
    /// Counts the pinata, then fills each free neighbour with a random block type from this level.
    /// Pinatas, pineapples and types that can hold a secondary block are left out, with a square as
    /// the fallback. New blocks get half the starting hit points, with a minimum of 1.
    /// </summary>
    public void pinataBlockDestroyed(BlockController controller)
    {
        //count always is 1 but keeping like the other blockDestroyed methods
        increaseObjectiveCurrentCount(LevelObjectiveMode.pinatas, 1);
        
        BlockLayout layout = controller.layout;
        int rowInPlayfield = layout.rowInPlayfield;
        int columnSpawnedIn = layout.columnSpawnedIn;

        List<Vector2i> emptySquares = findEmptySpotsAroundPosition(columnSpawnedIn, rowInPlayfield);
        if (emptySquares.Count == 0) return;

        List<BlockMeta> blocksInLevel = levelBuilder.getUniqueBlocksInLevel();
        for (int index = blocksInLevel.Count - 1; index >= 0; index--)
        {
	        if (blocksInLevel[index].blockType == BlockType.pinata)
	        {
		        blocksInLevel.RemoveAt(index);
	        }
	        else if (BlockController.blockTypeCanHaveSecondaryBlock(blocksInLevel[index].blockType))
	        {
		        blocksInLevel.RemoveAt(index);
	        }
	        else if (blocksInLevel[index].blockType == BlockType.pineapple)
	        {
		        blocksInLevel.RemoveAt(index);
	        }
        }

        if (blocksInLevel.Count == 0)
        {
	        blocksInLevel.Add(new BlockMeta() { blockType = BlockType.square });
        }

        int newHitPoints = controller.startingHitPoints / 2;
        newHitPoints = Mathf.Max(newHitPoints, 1);
        bool firstPinataBlock = true;
        for (int index = 0; index < emptySquares.Count; index++)
        {
	        BlockMeta selectedBlockMeta = blocksInLevel.PickRandom();

	        // While no non-armoured type has been picked yet, an armoured pick at neighbour index
	        // 3 is replaced by a plain square.
	        if (firstPinataBlock)
	        {
		        if (selectedBlockMeta.blockType == BlockType.armouredSquareOneSide ||
		            selectedBlockMeta.blockType == BlockType.armouredSquareTwoSides)
		        {
			        //selected armored block but it won't have the armor graphic which gets added on prepare for active
			        //so add the armor object into this block
			        if (index == 3)
			        {
				        selectedBlockMeta = new BlockMeta() { blockType = BlockType.square };
			        }
		        }
		        else
		        {
			        firstPinataBlock = false;
		        }
	        }

	        Vector2i emptySquare = emptySquares[index];
	        BlockType insertionBlockType = selectedBlockMeta.blockTypeForDisplay();
	        BlockController newBlock = levelBuilder.insertBlockAt(insertionBlockType, selectedBlockMeta.treasure,
		        newHitPoints, rowInPlayfield,
		        columnSpawnedIn, emptySquare.y, emptySquare.x, controller);
	        if (newBlock != null)
	        {
		        newBlock.setBlockAngle(selectedBlockMeta.randomAngle, selectedBlockMeta.angle);
		        if (newBlock.myBlockAnimator != null)
		        {
			        newBlock.myBlockAnimator.animateSpawnFromPinata();
		        }

		        // Each spawned block can raise the objective target according to its type.
		        checkForChangeToObjectiveTotalCount(insertionBlockType, 1);
	        }
        }
        
        if (!Physics2D.autoSyncTransforms) Physics2D.SyncTransforms();
    }

    
    /// <summary>
    /// Fires projectiles from the destroyed polymorph block at about a quarter of the active
    /// blocks, at least one (40 gives 10, 3 gives 1). Each target that is still alive when hit
    /// becomes the polymorph's secondary type. The secondary type and the objective type are both
    /// excluded as targets.
    /// </summary>
    public void polymorphBlockWasDestroy(BlockController polymorphBlock)
    {
        BlockType typeToPolymorphTo = polymorphBlock.secondaryBlockType;
        Vector3 blockDestroyedPosition = polymorphBlock.transform.position;

		//Blocks to exclude from selection
		List<BlockType> blockTypesToExclude = new List<BlockType>();
		blockTypesToExclude.Add(polymorphBlock.secondaryBlockType);
		
		//Exclude objective blocks from being targeted for transformation
		//If the level is 'clear all' mode and the user destroys a jelly, the game waits on the count of the underlying
		//type to meet the objective target.
		//If the jelly turns into the objective type it will make the target not obtainable - so don't
		BlockType objectiveBlockType = objectiveBlockTypeForCurrentLevel();
		blockTypesToExclude.Add(objectiveBlockType);
		
        //select a predefined number or blocks of the same type so we don't do something crazy (depth = 4 less blocks on the screen)
        //10 blocks of the 40 on the screen
        float polymorphPercent = 0.25f;
        int numberToPolymorph = Mathf.FloorToInt(activeBlockCount() * polymorphPercent);
        numberToPolymorph = Mathf.Max(numberToPolymorph, 1);

        List<BlockLayout> polymorphTargets = levelBuilder.getBlocksToPolymorph(numberToPolymorph, blockTypesToExclude, polymorphBlock.layout);
        
        for (int index = 0; index < polymorphTargets.Count; index++)
        {
	        BlockController polymorphTarget = polymorphTargets[index].controller;

	        //Do not polymorph blocks that are already objective blocks
	        if(polymorphTarget.blockType == BlockType.jelly && polymorphTarget.secondaryBlockType == objectiveBlockType) continue;
            
            GameObject projectileObject = SingletonMono<ObjectFactory>.instance.pooledObject("PolymorphBlockBullet");
            Projectile theBullet = projectileObject.GetComponent<Projectile>();
            theBullet.transform.parent = null;

			// The target ignores collisions and is flagged as polymorphing until its projectile
			// lands.
			polymorphTarget.collisionDelegate.ignoreCollisions = true;
            polymorphTarget.isActivelyPolymorphing = true;

            System.Action completionFunction = () =>
            {
                // A target destroyed while the projectile was in flight is left alone.
                if (polymorphTarget.currentHitPoints > 0)
                {
	                CollisionDelegate collisionDelegate = polymorphBlock.collisionDelegate;
	                BlockController newPolymorphedBlock = levelBuilder.replaceBlock(polymorphTarget, typeToPolymorphTo, polymorphBlock.treasure.treasureType(), collisionDelegate.transform.localEulerAngles.z, true);
	                newPolymorphedBlock.polymorphBlockEffect();
					
					//due do the ignoreCollisions = true the updating of layout was being stopped
					polymorphTarget.collisionDelegate.ignoreCollisions = false; //turn this back on or it will stay off
					
					//Track objective counting
					checkBlockForChangeToObjectiveTotalCount(polymorphTarget, -1);
					checkBlockForChangeToObjectiveTotalCount(newPolymorphedBlock, 1);
					
                    // Stamps the polymorph time, which turnDidComplete waits on for half a second.
                    lastBlockPolymorphTime = Time.time;
                }
            };
            SoundController.playSoundEvent("EVENT_Block_Changeling_plasma");
            theBullet.fireProjectile(blockDestroyedPosition, polymorphTarget.transform.position, completionFunction, 0.5f);

            // Kept so turnDidComplete can wait for every projectile to land.
            polymorphBullets.Add(theBullet); //cache to check on turn completion
        }
        
		// When no balls are out and the screen is clear, the turn ends after half a second, so the
		// projectiles can land first.
		if (!characterBallLauncher.waitingForBalls && allSolidBlocksOnScreenDestroyed())
		{
			DragInput.tryEnableDragInput(false);
			AnimationHelper.playAfterDelay(this, 0.5f, () => 
			{
                if (!levelIsComplete) turnDidComplete(0); //have to do this so polymorph bullets can fly and change
			});
		}
    }

    /// <summary>
    /// Fires a projectile at each active block of the knock block's secondary type. Other knock and
    /// polymorph blocks are skipped, and targets that are still alive on arrival take knock damage.
    /// </summary>
    public void knockBlockWasDestroyed(BlockController knockBlock)
    {
    	//fire bullets at the linked blocks and make them damage 1 pt or if the same type as the knock link - destroy it
	    List<BlockLayout> blocksToKnock = levelBuilder.getActiveBlocksOfType(knockBlock.secondaryBlockType);
	    Vector3 blockDestroyedPosition = knockBlock.transform.position;

	    for (int index = 0; index < blocksToKnock.Count; index++)
	    {
		    BlockController blockToDestroy = blocksToKnock[index].controller;
		    if (blockToDestroy == knockBlock) continue;
		    if (blockToDestroy.blockType == BlockType.knock || blockToDestroy.blockType == BlockType.polymorph) continue;

		    GameObject projectileObject = SingletonMono<ObjectFactory>.instance.pooledObject("KnockBlockBullet");
		    Projectile theBullet = projectileObject.GetComponent<Projectile>();

		    System.Action completionFunction = () =>
		    {
			    if (blockToDestroy.currentHitPoints > 0)
			    {
				    blockToDestroy.knockBlockDamage();
			    }
		    };

		    theBullet.fireProjectile(blockDestroyedPosition, blockToDestroy.transform.position, completionFunction, 0.5f);
	    }
    }

    /// <summary>
    /// Counts toward the objective and posts PaintBlockDestroyed only on painting levels.
    /// </summary>
    public void paintBlockWasDestroyed(BlockController controller)
    {
        if (theLevel != null)
        {
            if(theLevel.objectiveMode==LevelObjectiveMode.painting)
            {
                increaseObjectiveCurrentCount(LevelObjectiveMode.painting, 1);
                
                NotificationServer.instance.postNotification("PaintBlockDestroyed");
            }
        }
    }
    
    /// <summary>
    /// Notified by block directly - make this the first point of notification and then it posts notifications to interested parties
    /// </summary>
	public void blockWasDestroyed(BlockController theBlock)
	{
		//Support for the polymorph pinata behavior
		lastBlockDestroyedTime = Time.time;
        
        // Only solid blocks raise the turn's destroy count, its multiplier and the level count. A
        // small bonus pops from the second kill of a turn onward.
        if(theBlock.blockIsSolid())
        {
            blocksDestroyedThisTurn++;
            updateScoreMultiplier();
            if(blocksDestroyedThisTurn>1)
                popSmallScoreBonus(theBlock.transform);

            blocksDestroyedThisLevel++;
        }
		
		//Pay out for this block
		theBlock.dropLoot();

        // Destroying a green blob or an ooze resets the builder's blob counter.
        if (theBlock.blockType == BlockType.blobGreen || theBlock.blockType == BlockType.ooze) levelBuilder.resetBlobCounter();
        
        //start chains of events separated by block type:
        if (theBlock.blockType == BlockType.polymorph)
        {
            polymorphBlockWasDestroy(theBlock);
        }
        else if (theBlock.blockType == BlockType.knock)
        {
	        knockBlockWasDestroyed(theBlock);
        }
        else if (theBlock.blockType == BlockType.ooze)
        {
            increaseObjectiveCurrentCount(LevelObjectiveMode.oozes, 1);
        }
        else if (theBlock.blockType == BlockType.pineapple)
        {
            increaseObjectiveCurrentCount(LevelObjectiveMode.pineapples, 1);
        }
        else if (theBlock.blockType == BlockType.scatter)
        {
	        scatterBlockDestroyed(theBlock);
        }
        else if (theBlock.blockType == BlockType.pinata)
        {
	        pinataBlockDestroyed(theBlock);
        }
        else if (theBlock.blockType == BlockType.jelly)
        {
	        jellyBlockDestroyed(theBlock);
        }
        else if (theBlock.blockType == BlockType.painting)
        {
	        paintBlockWasDestroyed(theBlock);
        }
        
        //Increase objective current count for level clear objective mode
        if(theBlock.blockIsSolid()) increaseObjectiveCurrentCount(LevelObjectiveMode.clearAll, 1);

		//frees this highlander block to be reused
        //had to to this at the end of chain because of polymorph looping through the base block
        levelBuilder.returnToPool(theBlock.gameObject, true);
        // The block is already back in the pool when the screen-clear and low-block checks run.
        checkForScreenClear();
		checkLowBlocks();

		checkForDestroyTutorials(theBlock);
		NotificationServer.instance.postNotification("BlockWasDestroyed", theBlock);

        //this is done again at row advance but if the last row is destroyed there will be no advance
        // and cause the counter to not update correctly
        // because of chain blocks being destroyed after check finds a screen clear, only update when the count has changed
        int clearedRowCount = levelBuilder.clearedSolidRowCount();
        // Only a changed cleared row count is sent. The notification carries the difference, so 5
        // after 3 sends 2.
        if (clearedRowCount != lastRowClearCount)
        {
	        SingletonMono<BottomBar>.instance.incrementDepthMeter(clearedRowCount);
	        NotificationServer.instance.postNotification("ClearedSolidRowCountChanged", clearedRowCount - lastRowClearCount);
			lastRowClearCount = clearedRowCount;
        }
		
		// Pause is disabled only when the screen or objective is clear and the objective
		// percentage has reached 1.
		bool hasCompletedObjective = allSolidBlocksOnScreenDestroyed() || hasObjectiveBeenCompleted();
		if (hasCompletedObjective && getLevelObjectivePercent() >= 1f)
		{
			TopBar.setPauseInteractiveState(false);
		}
		
		// Ends the turn early after half a second when the screen or objective is clear with no
		// balls out, unless a delayed turn end is already pending.
		if (delayedTurnDidCompleteCoroutine == null && !characterBallLauncher.waitingForBalls && hasCompletedObjective)
		{
			DragInput.tryEnableDragInput(false);
			AnimationHelper.playAfterDelay(this, 0.5f, () => 
			{
                if (!levelIsComplete) turnDidComplete(0); //have to do this so polymorph bullets can fly and change
			});
		}
	}

    /// <summary>
    /// Adds to the current count only when the given mode matches the level's mode, so the callers
    /// can report every mode without checking first.
    /// </summary>
    public void increaseObjectiveCurrentCount(LevelObjectiveMode objectiveMode, int amount)
    {
        if (theLevel == null) return;
        if(objectiveMode == theLevel.objectiveMode)
		{
			objectiveCurrentCount += amount;
			NotificationServer.instance.postNotification("ObjectiveCurrentCountChanged", objectiveCurrentCount);
		}
    }

	/// <summary>
	/// A jelly counts as itself and as its secondary type, each adjusted by the same amount.
	/// </summary>
	public void checkBlockForChangeToObjectiveTotalCount(BlockController block, int objectiveChangeIfMatched)
	{
		checkForChangeToObjectiveTotalCount(block.blockType, objectiveChangeIfMatched);
		if (block.blockType == BlockType.jelly)
		{
			SingletonMono<PlaytimeOverseer>.instance.checkForChangeToObjectiveTotalCount(block.secondaryBlockType, objectiveChangeIfMatched);
		}
	}

	/// <summary>
	/// Changes the target only for clearAll with a solid type, or for the oozes, pinatas and
	/// pineapples modes with their own type. Gem and painting targets never change here.
	/// </summary>
	public void checkForChangeToObjectiveTotalCount(BlockType blockType, int objectiveChangeIfMatched)
	{
		if ((theLevel.objectiveMode == LevelObjectiveMode.clearAll && BlockController.blockTypeIsSolid(blockType)) ||
		    (theLevel.objectiveMode == LevelObjectiveMode.oozes && blockType == BlockType.ooze) ||
		    (theLevel.objectiveMode == LevelObjectiveMode.pinatas && blockType == BlockType.pinata) ||
		    (theLevel.objectiveMode == LevelObjectiveMode.pineapples && blockType == BlockType.pineapple))
		{
			objectiveTotalCount += objectiveChangeIfMatched;
			NotificationServer.instance.postNotification("ObjectiveCurrentCountChanged", objectiveCurrentCount);
		}
	}

	/// <summary>
	/// Special levels always report 0. Otherwise the value is current over target, clamped to 0 to
	/// 1, so 7 of 10 gives 0.7.
	/// </summary>
	public float getLevelObjectivePercent()
    {
		if (specialLevelID != null) return 0;
        
        return Mathf.Clamp01((float)objectiveCurrentCount/(float)objectiveTotalCount);
    }

	public void incrementBallBounceCount(int amount)
	{
		ballBounceCountThisTurn += amount;
	}

	/// <summary>
	/// Removes outfits, pulls back and clears balls, resets the block factory and disables the
	/// launcher, leaving the scene ready for the next level.
	/// </summary>
	public void cleanUpAfterLevelClose()
	{
		characterAnimator.piffleAnimationObjectActivator.removeAllOutfits();
		characterBallLauncher.pullBackAllBallsImmediately();
		characterBallLauncher.cleanUpVictory();
		levelBuilder.resetFactory();
		characterBallLauncher.enabled = false;
	}

	public void onboardingDestroyActiveBlocks()
	{
		characterAnimator.idleAnimation();
		levelBuilder.forceDestroyAllActiveBlocks();
	}

	public void narrativeWafflesTaken()
	{
		characterAnimator.showScared();
	}

	/// <summary>
	/// Clears all blocks, walks the character to the front, then starts the victory pose, the
	/// launch layout and the sounds once it arrives. The success animation is shown only for
	/// main-map levels.
	/// </summary>
	void playEndOfLevelVictory()
	{
        levelBuilder.forceDestroyAllActiveBlocks();
        NotificationServer.instance.postNotification("BlockWasDestroyed");
        NotificationServer.instance.postNotification("BlockWasDestroyed");

		characterAnimator.resetToCenter.forwardSpeed = 2f;
		characterAnimator.resetToCenter.moveToFront();
		// The x position is read before the move, so the balls are laid out from where the
		// character stood.
		float charPosX = characterAnimator.transform.localPosition.x;
		characterAnimator.resetToCenter.goForward( 
        
            () =>
            {
                characterAnimator.resetToCenter.forwardSpeed = characterAnimator.enterAnimSpeed;
				characterBallLauncher.characterAnim.layoutBallsForVictoryLaunch(charPosX);
                SoundController.playSoundEvent ("EVENT_LevelComplete_PiffleHappy");
				characterAnimator.animatorController.CrossFade("Character_Victory", 0.05f);
				if (LevelController.isMainMap(levelMap))
				{
					SingletonMono<DocBlockController>.instance.endOfLevelAnimation.showLevelSuccess();
				}
				
				AnimationHelper.playAfterDelay(this, 1.5f, () => 
				{
					SoundController.playSoundEvent("EVENT_LevelComplete_Celebration");
				});
			} );
	}

    /// <summary>
    /// Finds the completion animator once. A missing display or animator logs an error and skips
    /// both the animation and the end-of-level message.
    /// </summary>
    private void playObjectiveCompleteAnimation()
    {
        if (objectiveComplete == null)
        {
            ObjectiveDisplay container = SingletonMono<TopBar>.instance.GetComponentInChildren<ObjectiveDisplay>(true);
            if (container == null)
            {
                MDebug.LogError("[PlaytimeOverseer] Unable to find the ObjectiveDisplay");
                return;
            }
            objectiveComplete = container.completionAnimator;
            if (objectiveComplete == null)
            {
                MDebug.LogError("[PlaytimeOverseer] The completionAnimator variable is null on the ObjectiveDisplay");
                return;
            }
        }

        objectiveComplete.goForward(
			() =>
			{
                objectiveComplete.moveToFront();
				playEndOfLevelEffect();
			});

        SoundController.playSoundEvent("UI_ObjectiveCount_LevelSuccess");
    }

    private void playEndOfLevelEffect()
    {
        string content = LocalizationController.stringForKey("screen_clear_level_complete");
        // Special levels use the alternate completion text.
        if (specialLevelID != null)
        {
            content = LocalizationController.stringForKey("screen_clear_level_complete_2");
        }

        // Marks a message as showing, so checkForBonuses stays silent during the victory message.
        screenMessageShowing = true;
        doBonusEffect(content, "screen_clear_great_shot_bonus",null,true);

        SoundController.playSoundEvent("EVENT_Bonus_Great_Shot");
    }

    void playEndOfTutorialEffect()
    {
        screenMessageShowing = true;
        string content = LocalizationController.stringForKey("screen_clear_tutorial_bonus");
        doBonusEffect(content, "screen_clear_great_shot_bonus");
        
        SoundController.playSoundEvent("EVENT_Bonus_Great_Shot");
    }

    /// <summary>
    /// Applies at most one bonus per call, in this order: great shot, last ball, bounce count,
    /// chain boom, combo. Each applies its multiplier even without a message. Messages are
    /// suppressed while blocks are low, and the great-shot message is also suppressed in tutorials.
    /// </summary>
    public bool checkForBonuses(bool displayBonusMessage)
    {
        if (screenMessageShowing) return false;
        
		// Can't use screen clear depth, because its wrong if the char is wrong
        if (levelBuilder.hasSolidBlocksBelowRow(rowsInPlayfield - 1))
        {
            displayBonusMessage = false;
        }
        
        if (greatShotBonus())
        {
			SingletonMono<PlaytimeOverseer>.instance.addBonusMultiplier(greatShotBonusMultiplier);
			// The shown score is read after the multiplier rises, so it includes the bonus.
			int scoreToTransfer = scoreThisTurn * scoreMultiplierThisTurn;
            if (displayBonusMessage && !isTutorialLevel)
            {
				string content = "\n" + LocalizationController.stringForKey("screen_clear_great_shot_bonus");
				screenMessageShowing = true;
	            doBonusEffect(content, "screen_clear_great_shot_bonus", "\n+" + scoreToTransfer);
	            SoundController.playSoundEvent("EVENT_Bonus_Great_Shot");
            }
            return true;
        }

        if (lastBallBonus())
        {
            SingletonMono<PlaytimeOverseer>.instance.addBonusMultiplier(lastBallBonusMultiplier);
			if (displayBonusMessage)
			{
				int scoreToTransfer = scoreThisTurn * scoreMultiplierThisTurn;
				string content = "\n" + LocalizationController.stringForKey("screen_clear_last_ball_bonus");
				screenMessageShowing = true;
				doBonusEffect(content, "screen_clear_last_ball_bonus", "\n+" + scoreToTransfer);
				SoundController.playSoundEvent("EVENT_Bonus_Last_Ball");
			}
            return true;
        }

        if (bounceCountBonus())
        {
            SingletonMono<PlaytimeOverseer>.instance.addBonusMultiplier(bounceCountBonusMultiplier);
			// Raises the threshold by 3, so a second bounce bonus in the same turn needs 3 more
			// bounces per ball.
			effectiveBounceCountBonus += 3;
			if (displayBonusMessage)
			{
				int scoreToTransfer = scoreThisTurn * scoreMultiplierThisTurn;
				string content = "\n" + LocalizationController.stringForKey("screen_clear_bounce_count_bonus");
				screenMessageShowing = true;
				doBonusEffect(content, "screen_clear_bounce_count_bonus", "\n+" + scoreToTransfer);
				SoundController.playSoundEvent("EVENT_Bonus_Bounce_Count");
			}
            return true;
        }

        if (chainBoomBonus())
        {
	        SingletonMono<PlaytimeOverseer>.instance.addBonusMultiplier(chainBoomBonusMultiplier);
	        if (displayBonusMessage)
	        {
		        int scoreToTransfer = scoreThisTurn * scoreMultiplierThisTurn;
		        string content = "\n" + LocalizationController.stringForKey("screen_clear_chain_boom_bonus");
		        screenMessageShowing = true;
		        doBonusEffect(content, "screen_clear_chain_boom_bonus", "\n+" + scoreToTransfer);
		        SoundController.playSoundEvent("EVENT_Bonus_Chain_Boom");
	        }
	        return true;
        }

        // The combo adds no multiplier, since its multiplier already made it qualify. It only
        // shows the pending score.
        if (comboBonus())
        {
	        if (displayBonusMessage)
	        {
		        int scoreToTransfer = scoreThisTurn * scoreMultiplierThisTurn;
		        string content = "+" + scoreToTransfer + "\n";
		        screenMessageShowing = true;
		        doComboEffect(content, "score_aggregation");
		        SoundController.playSoundEvent("EVENT_Bonus_Great_Shot");
	        }
	        return true;
        }

        return false;
    }

    /// <summary>
    /// Applies the last-ball bonus unconditionally and shows its message with the score on a
    /// separate line.
    /// </summary>
    public void testLastShotBonus()
    {
		SingletonMono<PlaytimeOverseer>.instance.addBonusMultiplier(lastBallBonusMultiplier);
		int scoreToTransfer = scoreThisTurn * scoreMultiplierThisTurn;
        string content = "\n" + LocalizationController.stringForKey("screen_clear_last_ball_bonus");
        string content2 = content + "\n";
        content2 += LocalizationController.stringForKey("bonus_score") + "\n" + "+" + scoreToTransfer;

		screenMessageShowing = true;
		doBonusEffect(content2, "screen_clear_last_ball_bonus");
		SoundController.playSoundEvent("EVENT_Bonus_Last_Ball");
	}
	
	bool bounceCountBonus()
	{
		// For example, 10 balls with an effective factor of 6 need more than 60 bounces this turn.
		if (ballBounceCountThisTurn > ballCountAtTurnStart * effectiveBounceCountBonus)
		{
			return true;
		}

		return false;
	}

	bool comboBonus()
	{
		// Needs a multiplier above 3, so with no bonus multiplier that means at least 4 blocks
		// destroyed this turn.
		if (scoreMultiplierThisTurn > comboBonusMinMultiplier)
			return true;

		return false;
	}

    bool greatShotBonus()
    {
        // Needs at least greatShotMinBlocks destroyed this level. Then more than 80 percent of the
        // blocks present at turn start must fall this turn, so 9 of 10 qualifies and 8 does not.
        if (blocksDestroyedThisLevel < greatShotMinBlocks) return false;
        float pctDestroyedThisTurn = blockCountAtTurnStart * greatShotBonusFactor;
        if (blocksDestroyedThisTurn > pctDestroyedThisTurn)
        {
            return true;
        }
        
        return false;
    }

    bool lastBallBonus()
    {
        // The last turn's final bounce count must reach 23 or more.
        if (lastBallBounceCount < lastBallBonusMinBounce) return false;
        return true;
    }

	bool chainBoomBonus()
	{
		// Two or more chain explosions this turn qualify.
		if (chainExplosionsThisTurn > 1)
		{
			return true;
		}

		return false;
	}

	public void setTutorialScreenClear()
	{
	    // A depth of 100 keeps screen-clear bonuses out of reach, for tutorials.
	    depthLevelForScreenClear = 100;
	}

	public void resetScreenClear()
    {
		depthLevelForScreenClear = 5;
	}

	/// <summary>
	/// When the last solid block on screen falls after launches, balls are pulled back or the
	/// magnet is shown. The screen then counts as cleared for the next deploy. With at least
	/// minBlocksForScreenClearMsg kills past depth 6 (default), the turn gains its kill count as
	/// multiplier and one message.
	/// </summary>
	public void checkForScreenClear()
	{
        if (levelIsComplete) return;
        
		if (allSolidBlocksOnScreenDestroyed() && characterBallLauncher.launchCount > 0)
		{
			if (autoPullBackBallsAtScreenClear)
			{
				AnimationHelper.playAfterDelay(this, 0.45f, () => { characterBallLauncher.pullBackAllBalls(); });
			}
			else
			{
				characterBallLauncher.showMagnetEarly();
			}
		}

        if (activeSolidBlockCount()>0) return; //if there is still something on the playfield - bail - yes we should check for partial clear which means depth at clear
	    checkForEmptyRows = true;
        screenWasClearedForRowDeploy = true;

        if (blocksDestroyedThisTurn < minBlocksForScreenClearMsg) return;

        if (depthThisLevel() >= depthLevelForScreenClear + 1)
        {
			SingletonMono<PlaytimeOverseer>.instance.addBonusMultiplier(blocksDestroyedThisTurn);

			if (!screenMessageShowing)
            {
                screenMessageShowing = true;
				AnimationHelper.playAfterDelay(this, 0.15f, () => 
				{
					doScreenClearEffect();
				});
            }
        }
    }
    
    public void doScreenClearEffect()
    {
       SingletonMono<ParticleController>.instance.playParticleEventAtSource("UI_Fireworks", transform, 0);
        var shakeParams = new ShakeParams(.75f, 1.0f);
        NotificationServer.instance.postNotification("ShakeShake", shakeParams);

		// The figure shown is turn score times kills. It is for display only and is not passed to
		// awardScore.
		int speicalClearBonus = scoreThisTurn * blocksDestroyedThisTurn;

		var content = "\n" + LocalizationController.stringForKey("bonus_score");
		var score = "+" + speicalClearBonus;
		ScreenClearMessage.showRandomClearMessage(content, score);
		// Sound tiers: 16 or more kills, 8 or more, and otherwise the minimum message count.
		if (blocksDestroyedThisTurn >= 16)
		{
			SoundController.playSoundEvent("EVENT_Bonus_Screen_Clear_x16");
		}
		else if (blocksDestroyedThisTurn >= 8)
		{
			SoundController.playSoundEvent("EVENT_Bonus_Screen_Clear_x8");
		}
		else if (blocksDestroyedThisTurn >= minBlocksForScreenClearMsg)
		{
			SoundController.playSoundEvent("EVENT_Bonus_Screen_Clear_x2");
		}
        characterAnimator.showHappy(.35f);
	}
	
	/// <summary>
	/// This is used now for a combo and to avoid multiple lines of text when there is a bonus channged.
	/// There is no animation played unlike screen clear and last ball bonus animations
	/// </summary>
	/// <param name="content"></param>
	public void doComboEffect(string content, string colorKey)
    {
        ScreenClearMessage.setColorWithKey(colorKey);
		ScreenClearMessage.showClearMessage(content);
    }
    
    /// <summary>
	/// Show the bonus effect message.  In old code was shared by both the great shot & last shot bonuses.
    /// v4 made this work differently by leaving the next line blank for the score
    /// </summary>
    /// <param name="content"></param>
    /// <param name="score">If using showRandomClearMessage send null</param>
    /// <param name="isVictory">True if victory animation plays and clear message.</param>
    public void doBonusEffect(string content, string colorKey, string score = null, bool isVictory = false)
    {
        // Moves the particle source to the world origin before the fireworks play. Victory
        // messages skip the character's happy pose.
        effectParticleSource.position = Vector3.zero;
        ShakeParams shakeParams = new ShakeParams(.75f, 1.0f);
        NotificationServer.instance.postNotification("ShakeShake", shakeParams);
        SingletonMono<ParticleController>.instance.playParticleEventAtSource("UI_Fireworks", effectParticleSource, 0);

        ScreenClearMessage.setColorWithKey(colorKey);
        ScreenClearMessage.showClearMessage(content, score);
        if (isVictory == false)
        {
            characterAnimator.showHappy(.35f);
        }
    }

    public Vector3 positionForBlock(int x, int y)
    {
    	return levelBuilder.worldPosition(x, y);
    }

	/// <summary>
	/// Sets both the normal and the starting advance, so later deploys, and the cap after a screen
	/// clear, use this count.
	/// </summary>
	public void forceRowAdvance(int newRowAdvance)
	{
        rowAdvance = newRowAdvance;
        startRowAdvance = newRowAdvance;
	}
	
	public BlockLayout lowestBlock()
	{
    	return levelBuilder.lowestBlock();
	}

    public Vector3 playerPosition()
    {
		return characterBallLauncher.transform.position;
    }
    
    public void returnRogueBall(Physics2DBall theBall)
    {
        characterBallLauncher.returnBallToPool(theBall);
    }
}

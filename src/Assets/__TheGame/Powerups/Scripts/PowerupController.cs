/*
 * Tracks the player's powerups and boosts. Definitions arrive through the "definePowerup" and
 * "defineBoost" commands registered in bootstrap. bootstrapDidComplete then fixes the powerup
 * count, builds a sorted id list and loads saved counts and flags from the "pc" game state. Award,
 * use and callout methods change the per-item metas and call saveState. Mallet and bomb are
 * charged only after the player confirms or launches, while shuffler, freeze and boosts are
 * charged as they activate. The level-reset, turn-complete and bomb-launch notifications clear or
 * advance the freeze and bomb state.
 */
using InControl;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System;
using System.Text;
using UnityEngine;

public sealed class PowerupController : SingletonMono<PowerupController>
{
	/// <summary>
	/// Created by loadState, so saveState can only run after bootstrapDidComplete.
	/// </summary>
	private GameStateList stateList;
	/// <summary>
	/// Count taken in bootstrapDidComplete; loops bounded by it skip any powerup defined later.
	/// </summary>
	private int powerupCount;
	/// <summary>
	/// Dictionary keys, sorted, so saveState writes entries in a fixed order.
	/// </summary>
	private List<string> allPowerupIds;
	/// <summary>
	/// Lower-cased copies of the iconSvgs names, index for index, so getSvgIcon can compare without
	/// case; the two must keep the same length and order.
	/// </summary>
	private string[] iconSvgNames;

	public List<SVGImporter.SVGAsset> iconSvgs = new List<SVGImporter.SVGAsset>();

	private List<PowerupMeta> allPowerupMetasList = new List<PowerupMeta>(8);
	/// <summary>
	/// With the ignore-case comparer, "Bomb" and "bomb" find the same meta; a repeated id replaces
	/// the dictionary entry, while the list keeps both.
	/// </summary>
	private Dictionary<string, PowerupMeta> allPowerupMetasDictionary = new Dictionary<string, PowerupMeta>(8, StringComparer.OrdinalIgnoreCase);
	private List<BoostMeta> boosts = new List<BoostMeta>();
	public int powerupsUsedThisLevel { get; private set; }

	/// <summary>
	/// Smallest levelUnlocked over all defined boosts; stays int.MaxValue if none are defined.
	/// </summary>
	public int lowestBoostLevel = int.MaxValue;

	private TrafficLightController trafficLightPowerupController;

	/// <summary>
	/// Set from activateMallet until confirm or cancel; cancelMallet does nothing while it is
	/// false.
	/// </summary>
	private bool malletIsActive;
	/// <summary>
	/// Set when bomb mode starts. It is cleared by cancel, level reset, turn completion or an early
	/// freeze end. BombDidLaunch charges a bomb only while it is set.
	/// </summary>
	private bool bombIsActive;
	public const string gameStateKey = "pc";

	// Constants
	[Header("Boost Animation")]
	public float baseBoostDropDelay = 0.35f;
	/// <summary>
	/// Seconds added per activation index so boosts started together drop in turn, e.g. index 2
	/// waits 0.5 s longer than index 0.
	/// </summary>
	public float multiplieActivationTimingOffset = 0.25f;

	// Bootstrap

	public void bootstrap()
	{
		// Handlers must be registered before definition commands run; every definition reaches the
		// lists through these two methods.
		CommandDispatch.dispatcher.registerFunction("definePowerup", definePowerup);
		CommandDispatch.dispatcher.registerFunction("defineBoost", defineBoost);

		int capacity = iconSvgs.Count;

		iconSvgNames = new string[capacity];
		for (int i = 0; i < capacity; i++) {
			iconSvgNames[i] = iconSvgs[i].name.ToLower();
		}
	}

	public void bootstrapDidComplete()
	{
		// Taken after all definitions; loadState also needs the dictionary filled so saved ids can
		// be matched.
		powerupCount = allPowerupMetasList.Count;
		allPowerupIds = new List<string>(allPowerupMetasDictionary.Keys);
		allPowerupIds.Sort();
		loadState();

		// Looked up once; reset, turn handling, freeze activation and the row-advance check all
		// use it.
		trafficLightPowerupController = GameObject.FindObjectOfType<TrafficLightController>();

		NotificationServer.instance.addObserver(gameObject, "LevelDidReset", LevelDidReset);
		NotificationServer.instance.addObserver(gameObject, "turnDidComplete", turnDidComplete);
		NotificationServer.instance.addObserver(gameObject, "BombDidLaunch", BombDidLaunch);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Removes the three observers added in bootstrapDidComplete.
		NotificationServer.instance.removeObserver(gameObject, "LevelDidReset");
		NotificationServer.instance.removeObserver(gameObject, "turnDidComplete");
		NotificationServer.instance.removeObserver(gameObject, "BombDidLaunch");
	}

	private void definePowerup(Command theCommand)
	{
		PowerupMeta meta = new PowerupMeta(theCommand);
		allPowerupMetasList.Add(meta);
		allPowerupMetasDictionary[meta.powerupId] = meta;
	}

	private void defineBoost(Command theCommand)
	{
		BoostMeta meta = new BoostMeta(theCommand);
		boosts.Add(meta);

		if (meta.levelUnlocked < lowestBoostLevel) {
			lowestBoostLevel = meta.levelUnlocked;
		}
	}

	public BoostMeta boostWithID(string boostID)
	{
		// An id that does not parse becomes BoostType.none, which normally matches no defined
		// boost and yields null.
		BoostType type = BoostMeta.fastParseBoostType(boostID, BoostType.none);
		return boostWithType(type);
	}

	public BoostMeta boostWithType(BoostType theType)
	{
		// Linear scan that returns the first boost of the type, or null.
		for (int i = 0; i < boosts.Count; i++) {
			if (boosts[i].boostType == theType) {
				return boosts[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Builds comma-separated pairs of three-letter id prefix and count, boosts first and then
	/// powerups in definition order, e.g. one bomb with count 2 gives "bom,2". Each id needs at
	/// least three characters for Substring.
	/// </summary>
	public static string inventorySummaryAbbreviated()
	{
		StringBuilder sb = new StringBuilder(25);
		for (int i = 0; i < PowerupController.instance.boosts.Count; i++) {
			BoostMeta current = PowerupController.instance.boosts[i];
			if (sb.Length > 0) {
				sb.Append(",");
			}
			sb.Append(current.boostID.Substring(0, 3));
			sb.Append(",");
			sb.Append(current.currentCount.ToString());
		}

		for (int i = 0; i < PowerupController.instance.allPowerupMetasList.Count; i++) {
			PowerupMeta current = PowerupController.instance.allPowerupMetasList[i];
			if (sb.Length > 0) {
				sb.Append(",");
			}
			sb.Append(current.powerupId.Substring(0, 3));
			sb.Append(",");
			sb.Append(current.currentCount.ToString());
		}

		return sb.ToString();
	}

	public int boostCost(BoostType theType)
	{
		BoostMeta boost = boostWithType(theType);
		if (boost != null) {
			return boost.coinCost;
		} else {
			// A type with no defined boost is priced at 100 coins.
			return 100;
		}

	}

	/// <summary>
	/// Reads a count, then that many "id:unlock:count[:tutorial]" strings. Empty strings, entries
	/// with another number of fields and undefined ids are skipped, and negative counts are clamped
	/// to 0. For example "bomb:1:3" has three fields, so it sets count 3 and resets hasSeenTutorial
	/// to false.
	/// </summary>
	private void loadState()
	{
		stateList = new GameStateList(gameStateKey);
		int stateCount = stateList.nextInt();
		for (int i = 0; i < stateCount; i++) {
			string stateInfo = stateList.nextString();
			if (string.IsNullOrEmpty(stateInfo)) {
				continue;
			}

			string[] array = stateInfo.Split(':');
			int infoCount = array.Length;
			// Three fields is the layout without the tutorial flag; four is what saveState writes.
			if (infoCount == 3 || infoCount == 4) {
				PowerupMeta currentMeta;
				if (allPowerupMetasDictionary.TryGetValue(array[0], out currentMeta)) {
					currentMeta.unusedPowerupUnlockBool = array[1].parseBool();
					currentMeta.currentCount = array[2].parseInt();
					if (currentMeta.currentCount < 0) {
						currentMeta.currentCount = 0;
					}

					// this value is null when valid state lists are stored using the old 
					// file format, which did not yet have powerup tutorial flags
					if (infoCount == 4) {
						currentMeta.hasSeenTutorial = array[3].parseBool();
					} else {
						currentMeta.hasSeenTutorial = false;
					}
				} else {
					MDebug.LogWarning(string.Format("[PowerupController] Invalid powerup ID '{0}' found in save game.", array[0]));
				}
			}
		}
	}

	/// <summary>
	/// Resets every meta, then deletes the saved entry and reloads, so the metas match an empty
	/// save. If loadState has never run, only the in-memory reset happens.
	/// </summary>
	public void clearState()
	{
		for (int i = 0; i < boosts.Count; i++) {
			boosts[i].clearState();
		}

		for (int i = 0; i < allPowerupMetasList.Count; i++) {
			allPowerupMetasList[i].clearState();
		}

		if (stateList != null) {
			stateList.removeFromState();
			loadState();
		}
	}

	/// <summary>
	/// Writes the count, then one four-field string per id in sorted order, matching what loadState
	/// parses. Boosts then save themselves separately.
	/// </summary>
	public void saveState()
	{
		stateList.reset();
		int cachedPowerupCount = allPowerupIds.Count;
		stateList.pushState(cachedPowerupCount);

		for (int i = 0; i < cachedPowerupCount; i++) {
			string currentId = allPowerupIds[i];

			// The unlock field stores IsUnlocked, while loadState puts that field into
			// unusedPowerupUnlockBool.
			string unlockString = allPowerupMetasDictionary[currentId].IsUnlocked ? "1" : "0";
			string tutorialString = allPowerupMetasDictionary[currentId].hasSeenTutorial ? "1" : "0";
			string countString = allPowerupMetasDictionary[currentId].currentCount.ToString();
			stateList.pushState(currentId + ":" + unlockString + ":" + countString + ":" + tutorialString);
		}

		stateList.save();

		for (int i = 0; i < boosts.Count; i++) {
			boosts[i].saveState();
		}
	}

	// Notifications

	private void LevelDidReset()
	{
		// Clears freeze, the bomb flag and the per-level usage counter for the new attempt.
		trafficLightPowerupController.reset();
		bombIsActive = false;
		powerupsUsedThisLevel = 0;
	}

	/// <summary>
	/// A turn that ends with a bomb active does not advance freeze progress; the bomb flag is
	/// cleared either way.
	/// </summary>
	private void turnDidComplete()
	{
		if (!bombIsActive) {
            // prevent distruption to rows advancing when powerup animation is active
            if (trafficLightPowerupController.isPowerupActive) {
                trafficLightPowerupController.updateProgress();
            }
		}

		bombIsActive = false;
	}

	// Queries

	public int getTotalCurrentPowerupCount()
	{
		// Sums only the first powerupCount metas, so the result is 0 before bootstrapDidComplete.
		int output = 0;
		for (int i = 0; i < powerupCount; i++) {
			output += allPowerupMetasList[i].currentCount;
		}

		return output;
	}

	/// <summary>
	/// Case-insensitive match against the names cached in bootstrap; when none match it logs an
	/// error and returns null.
	/// </summary>
	public SVGImporter.SVGAsset getSvgIcon(string svgName)
	{
		string targetName = svgName.ToLower();
		int svgCount = iconSvgs.Count;
		for (int i = 0; i < svgCount; i++) {
			if (iconSvgNames[i] == targetName) {
				return iconSvgs[i];
			}
		}

		MDebug.LogError(string.Format("[PowerupController] Failed to find SVG named '{0}'. Have you made sure to click the 'Find All SVGs' button on the PowerupController prefab?", svgName.ToLower()));
		return null;
	}

	/// <summary>
	/// Only main-map levels grant items. Each powerup not yet marked tutorial-seen whose unlock
	/// level is at or below the current one gets its initialCount. The flag is set before awarding,
	/// so the save inside awardPowerup records it and a later call never grants the item again.
	/// </summary>
	public void unlockPowerupsIfRequired(int currentLevelNumber, string map = null)
	{
		if (!LevelController.isMainMap(map)) {
			return;
		}

		for (int i = 0; i < powerupCount; i++) {
			if (!allPowerupMetasList[i].hasSeenTutorial && allPowerupMetasList[i].levelUnlocked <= currentLevelNumber) {
				allPowerupMetasList[i].hasSeenTutorial = true;
				awardPowerup(allPowerupMetasList[i], allPowerupMetasList[i].initialCount, "tutorial");
			}
		}
	}

	/// <summary>
	/// getPowerup lower-cases the id, and an unknown id leaves powerup null here.
	/// </summary>
	public void powerupCalloutSeen(string powerupID)
	{
		PowerupMeta powerup = getPowerup(powerupID);
		powerup.hasSeenTutorial = true;
		saveState();
	}

	/// <summary>
	/// Uses the same test as unlockPowerupsIfRequired, so once that has run for the same level this
	/// returns null. Otherwise it returns the first match in definition order.
	/// </summary>
	public PowerupMeta getPowerupForCallout(int levelNumber, string map)
	{
		if (!LevelController.isMainMap(map)) {
			return null;
		}

		for (int i = 0; i < powerupCount; i++) {
			if (!allPowerupMetasList[i].hasSeenTutorial && allPowerupMetasList[i].levelUnlocked <= levelNumber) {
				return allPowerupMetasList[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Matches the exact level only; powerup ids come before boost ids.
	/// </summary>
	public List<string> powerupsUnlockedAtLevel(int levelNumber)
	{
		List<string> output = new List<string>();
		for (int i = 0; i < allPowerupMetasList.Count; i++) {
			if (allPowerupMetasList[i].levelUnlocked == levelNumber) {
				output.Add(allPowerupMetasList[i].powerupId);
			}
		}

		for (int i = 0; i < boosts.Count; i++) {
			if (boosts[i].levelUnlocked == levelNumber) {
				output.Add(boosts[i].boostID);
			}
		}

		return output;
	}

	public List<PowerupMeta> currentlyAvailablePowerups()
	{
		List<PowerupMeta> output = new List<PowerupMeta>();
		for (int i = 0; i < allPowerupMetasList.Count; i++) {
			if (allPowerupMetasList[i].IsUnlocked) {
				output.Add(allPowerupMetasList[i]);
			}
		}

		return output;
	}

	public List<BoostMeta> currentlyAvailableBoosts()
	{
		List<BoostMeta> output = new List<BoostMeta>();
		for (int i = 0; i < boosts.Count; i++) {
			if (boosts[i].IsUnlocked) {
				output.Add(boosts[i]);
			}
		}

		return output;
	}

    /// <summary>
    /// Lower-cases the id unless told it already is; ids other than the four named queue nothing.
    /// </summary>
    public void setupCallouts(string powerupId, bool idAlreadyToLowered = false)
    {
        powerupId = idAlreadyToLowered ? powerupId : powerupId.ToLower();

        if (powerupId == "shuffler") {
            PlaytimeOverseer.instance.queueCallout(CalloutType.shuffler);
            return;
        }

        if (powerupId == "mallet") {
            PlaytimeOverseer.instance.queueCallout(CalloutType.mallet);
            return;
        }

        if (powerupId == "bomb") {
            PlaytimeOverseer.instance.queueCallout(CalloutType.bomb);
            return;
        }

        if (powerupId == "freeze") {
            PlaytimeOverseer.instance.queueCallout(CalloutType.freeze);
            return;
        }
    }

    public List<string> getAllPowerupIds()
	{
		return allPowerupIds.Clone();
	}

	/// <summary>
	/// A null id returns false before the lookup, because a Dictionary lookup on a null key throws;
	/// the comparer makes the match case-insensitive.
	/// </summary>
	public bool isPowerup(string powerupID)
	{
		PowerupMeta current = null;

		if (powerupID == null) {
			MDebug.LogGreen("tried to find a null powerup");
			return false;
		}
		if (allPowerupMetasDictionary.TryGetValue(powerupID, out current)) {
			return true;
		}
		return false;
	}

	public bool isBoost(string boostID)
	{
		var currentType = BoostMeta.fastParseBoostType(boostID);
		if (currentType == BoostType.none) {
			return false;
		} else {
			return true;
		}
	}

	/// <summary>
	/// Lower-cases first unless told not to, and the comparer ignores case as well. An unknown id
	/// logs an error and returns null, which callers must handle.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public PowerupMeta getPowerup(string powerupId, bool idAlreadyToLowered = false)
	{
		PowerupMeta output = null;
		if (!allPowerupMetasDictionary.TryGetValue(idAlreadyToLowered ? powerupId : powerupId.ToLower(), out output)) {
			MDebug.LogError(string.Format("[PowerupController] Tried to get invalid powerup ID '{0}'", powerupId));
		}
		return output;
	}

	public void unlockPowerup(string powerupId, bool idAlreadyToLowered = false)
	{
		PowerupMeta powerup = getPowerup(powerupId, idAlreadyToLowered);
		unlockPowerup(powerup);
	}

	/// <summary>
	/// Posts LoadoutCountDidChange for a non-null meta; nothing on the meta itself is changed here.
	/// </summary>
	public void unlockPowerup(PowerupMeta thePowerup)
	{
		if (thePowerup == null) {
			return;
		}
		NotificationServer.instance.postNotification("LoadoutCountDidChange");
	}

	public void lockPowerup(string powerupId, bool idAlreadyToLowered = false)
	{
		PowerupMeta powerup = getPowerup(powerupId, idAlreadyToLowered);
		lockPowerup(powerup);
	}

	public void lockPowerup(PowerupMeta thePowerup)
	{
		if (thePowerup == null) {
			return;
		}
		NotificationServer.instance.postNotification("LoadoutCountDidChange");
	}

	/// <summary>
	/// Null or a count of exactly zero means there is nothing to use.
	/// </summary>
	public bool hasPowerupToUse(PowerupMeta thePowerup)
	{
		if (thePowerup == null) {
			return false;
		}

		if (thePowerup.currentCount == 0) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Expects a non-null meta (usePowerup checks first); freeze is refused while the traffic-light
	/// effect is already running.
	/// </summary>
	public bool isPowerupAllowed(PowerupMeta thePowerup)
	{
		if (thePowerup.powerupId == "freeze" && trafficLightPowerupController.isPowerupActive) {
			return false;
		}

		return true;
	}

	public bool usePowerup(string powerupId, bool isFirstTimeShowing = false)
	{
		PowerupMeta thePowerup = getPowerup(powerupId);
		return usePowerup(thePowerup, isFirstTimeShowing);
	}

	/// <summary>
	/// Checks availability, then permission, then activates. Only activations that return true are
	/// charged here, so mallet and bomb, which return false, are charged later on confirm or
	/// launch. Once both checks pass the method returns true, even then.
	/// </summary>
	public bool usePowerup(PowerupMeta thePowerup, bool isFirstTimeShowing = false)
	{
		if (!hasPowerupToUse(thePowerup)) {
			return false;
		}

		if (!isPowerupAllowed(thePowerup)) {
			return false;
		}

		bool success = activatePowerup(thePowerup.powerupId, isFirstTimeShowing);
		if (success) {
			substractPowerup(thePowerup);
		}
		return true;
	}

	/// <summary>
	/// Saves, updates the loadout UI and logs the use with the remaining count.
	/// </summary>
	private void substractPowerup(PowerupMeta thePowerup)
	{
		thePowerup.currentCount -= 1;
		saveState();
		NotificationServer.instance.postNotification("LoadoutCountDidChange");
		PiffleAnalyticsController.instance.logEventPowerupUsed(thePowerup.powerupId, 1, thePowerup.currentCount);
	}

	public void awardPowerup(string powerupId, int amount, string source, int coinCost = 0)
	{
		PowerupMeta thePowerup = getPowerup(powerupId);
		awardPowerup(thePowerup, amount, source, coinCost);
	}

	/// <summary>
	/// Adds the amount as given and saves before the notification and analytics go out.
	/// </summary>
	public void awardPowerup(PowerupMeta thePowerup, int amount, string source, int coinCost = 0)
	{
		if (thePowerup == null) {
			return;
		}
		thePowerup.currentCount += amount;
		saveState();
		NotificationServer.instance.postNotification("LoadoutCountDidChange");
		PiffleAnalyticsController.instance.logEventPowerupAcquired(thePowerup.powerupId, amount, thePowerup.currentCount, coinCost, source);
	}

	/// <summary>
	/// Refuses once the level is complete, when no solid blocks remain, or while the launcher's
	/// waitingForBalls is set.
	/// </summary>
	public bool canActivatePowerups()
	{
		if (PlaytimeOverseer.instance.levelIsComplete) {
			return false;
		}

		if (PlaytimeOverseer.instance.levelBuilder.activeSolidBlockCount() == 0) {
			return false;
		}

		if (PlaytimeOverseer.instance.characterBallLauncher.waitingForBalls) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// The count is lowered, clamped at zero and saved before the switch runs, whatever the result.
	/// Analytics and BoostWasActivated follow only on success. With the default offset, index 1
	/// adds 0.25 s of stagger.
	/// </summary>
	public bool activateBoost(BoostType boost, Transform dropTarget, int activationIndex)
	{
		BoostMeta theBoost = boostWithType(boost);
		if (theBoost != null) {
			theBoost.currentCount -= 1;
			if (theBoost.currentCount < 0) {
				theBoost.currentCount = 0;
			}

			saveState();

			float boostDelay = activationIndex * multiplieActivationTimingOffset;
			bool success = false;
			switch (boost) {
				case BoostType.canOfPiffles:
					success = activateCanOfBalls(dropTarget, boostDelay);
					break;
				case BoostType.bounceVision:
					success = activateBounceVision(dropTarget, boostDelay);
					break;
				case BoostType.superPiffle:
					success = activateSuperPiffle(dropTarget, boostDelay);
					break;

				default:
					MDebug.LogError(string.Format("[PowerupController] activateBoost() isn't set up to handle boost: {0}", boost));
					break;
			}

			if (success) {
				PiffleAnalyticsController.instance.logEventPowerupUsed(theBoost.boostID, 1, theBoost.currentCount);
				NotificationServer.instance.postNotification("BoostWasActivated", boost);
			}
			return success;
		} else {
			MDebug.LogError(string.Format("[PowerupController] Failed to get boostWithType: {0}", boost));
			return false;
		}

	}

	/// <summary>
	/// Expects a defined boost of this type, since boostWithType returns null otherwise.
	/// </summary>
	public void awardBoost(BoostType boostType, int amount, string source, int coinCost = 0)
	{
		BoostMeta theBoost = boostWithType(boostType);
		theBoost.currentCount += amount;
		saveState();
		NotificationServer.instance.postNotification("LoadoutCountDidChange");
		PiffleAnalyticsController.instance.logEventPowerupAcquired(theBoost.boostID, amount, theBoost.currentCount, coinCost, source);
	}

	/// <summary>
	/// Returns the first boost in definition order whose canDoCalloutForLevel accepts the level,
	/// and none outside the main map.
	/// </summary>
	public BoostType getBoostTypeForCallout(int levelNumber, string map)
	{
		if (!LevelController.isMainMap(map)) {
			return BoostType.none;
		}

		for (int i = 0; i < boosts.Count; i++) {
			BoostMeta currentBoost = boosts[i];
			if (currentBoost.canDoCalloutForLevel(levelNumber)) {
				return currentBoost.boostType;
			}	
		}

		return BoostType.none;
	}

	public bool isBoostUnlocked(BoostType boostType)
	{
		for (int i = 0; i < boosts.Count; i++) {
			BoostMeta currentBoost = boosts[i];
			if (currentBoost.boostType == boostType) {
				return currentBoost.IsUnlocked;
			}
		}

		return false;
	}

	public bool hasAnyBoostBeenCalledOut()
	{
		for (int i = 0; i < boosts.Count; i++) {
			if (boosts[i].hasSeenTutorial) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Saves only when a boost of the given type exists.
	/// </summary>
	public void boostCalloutSeen(BoostType boostType)
	{
		for (int i = 0; i < boosts.Count; i++) {
			BoostMeta currentBoost = boosts[i];
			if (currentBoost.boostType == boostType) {
				currentBoost.hasSeenTutorial = true;
				saveState();
				break;
			}
		}
	}

	/// <summary>
	/// Sets the flags in memory only; they persist at the next saveState.
	/// </summary>
	public void debugUnlockAllCallouts()
	{
		for (int i = 0; i < boosts.Count; i++) {
			boosts[i].hasSeenTutorial = true;
		}

		for (int i = 0; i < allPowerupMetasList.Count; i++) {
			allPowerupMetasList[i].hasSeenTutorial = true;
		}
	}

	/// <summary>
	/// Acts only when the showDebugButtons environment flag is on.
	/// </summary>
	public void debugTryForceUnlockBoost(int levelNumber)
	{
		if (EnvironmentController.boolForKey("showDebugButtons")) {
			for (int i = 0; i < boosts.Count; i++) {
				BoostMeta current = boosts[i];
				if (current.levelUnlocked <= levelNumber) {
					current.hasSeenTutorial = true;
				}
			}

			saveState();
		}
	}

	/// <summary>
	/// Dispatches on the first character alone, matched case-sensitively, e.g. "bomb" reaches
	/// activateBomb.
	/// </summary>
	public bool activatePowerup(string powerupId, bool isFirstTimeShowing)
	{
		switch (powerupId[0]) {
			case 'b':
                return activateBomb(isFirstTimeShowing);
			case 'f':
                return activateFreeze();
            case 'm':
                return activateMallet(isFirstTimeShowing);
            case 's':
                return activateShuffler();
            default:
				MDebug.LogError(string.Format("[PowerupController] activatePowerup() isn't set up to handle powerupId: {0}", powerupId));
                return false;
        }
	}

    /// <summary>
    /// Each cancel returns early unless its mode is active, so only the active mode is undone.
    /// </summary>
    public void cancelPowerup()
    {
        cancelMallet();
        cancelBombMode();
    }
	
	/// <summary>
	/// Returns true when rows should stay put. Freeze is checked first, so the bomb rule applies
	/// only when the freeze effect is not running.
	/// </summary>
	public bool arePowerupsPausingRowAdvance(int count)
	{
		bool allBlocksAreDestroyed = PlaytimeOverseer.instance.allSolidBlocksOnScreenDestroyed();

		if (trafficLightPowerupController.isPowerupActive) {
			// if the freeze powerup is active and the player has successfully
			// defeated all blocks on screen, deactivate the freezing effect
			// early to allow the row counting to finish instead of pausing
			if (allBlocksAreDestroyed) {
                bombIsActive = false;
                trafficLightPowerupController.deactivateFreezeEffect();
				return false;
			}
			
            // Hands the held-back row count to the freeze controller while the pause holds.
            trafficLightPowerupController.updateRowCountAdvancePrevented(count);
            return true;
		}

		// stop the row from advancing until the player has completed the turn,
		// as long as there are still blocks left on screen
		if (bombIsActive && !EnvironmentController.boolForKey("bombs trigger advance") && 	!allBlocksAreDestroyed) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Merges the chosen named tables, removes every entry AwardPanelController reports
	/// unavailable, and draws one. Returns fallbackDrop when both sources are excluded or nothing
	/// is left.
	/// </summary>
	public static string dailyChallengeLootDrop(bool includePowerups = true, bool includeBoosts = true, string fallbackDrop = "mallet")
	{
		if (!includePowerups && !includeBoosts) {
			return fallbackDrop;
		}

		LootDropTable lootDrops = new LootDropTable();

		if (includePowerups) {
			lootDrops.addEntries(LootDropTableController.instance.tableWithName("dailychallenge_powerup_drop"));
		}

		if (includeBoosts) {
			lootDrops.addEntries(LootDropTableController.instance.tableWithName("dailychallenge_boost_drop"));
		}

		List<string> allEntries = lootDrops.allEntries();

		// remove every entry that is not currently available from the table

		List<string> removalList = new List<string>();
		for (int i = 0; i < allEntries.Count; i++) {
			if (!AwardPanelController.itemIsAvailable(allEntries[i])) {
				removalList.Add(allEntries[i]);
			}
		}

		lootDrops.removeEntriesFromTable(removalList);

		if (lootDrops.Count == 0) {
			return fallbackDrop;
		}

		return lootDrops.dropLoot();
	}


	/// <summary>
	/// Same draw as the daily challenge, with a different default fallback.
	/// </summary>
	public static string chestLootDrop(bool includePowerups = true, bool includeBoosts = true, string fallbackDrop = "bouncevision")
	{
		return dailyChallengeLootDrop(includePowerups, includeBoosts, fallbackDrop);
	}

	/// <summary>
	/// Reverse of the mapping in setupCallouts; any other callout type gives an empty string.
	/// </summary>
	public static string powerupIDForCallout(CalloutType calloutType)
	{
		if (calloutType == CalloutType.mallet) {
			return "mallet";
		}

		if (calloutType == CalloutType.bomb) {
			return "bomb";
		}

		if (calloutType == CalloutType.shuffler) {
			return "shuffler";
		}

		if (calloutType == CalloutType.freeze) {
			return "freeze";
		}

		return string.Empty;
	}

	// Activations    

	private bool activateMallet(bool isFirstTimeShowing)
	{
		// Returns false so usePowerup does not charge; confirmMallet charges once a block is
		// chosen.
		InteractionPanel.showInteractionPanel("mallet", isFirstTimeShowing, confirmMallet, cancelMallet);
		malletIsActive = true;
		PlaytimeOverseer.instance.characterAnimator.equipHammerAnimation();
		return false;
	}

	/// <summary>
	/// A null layout returns false and changes nothing. For a block, it closes the panel, disables
	/// dragging until the animation callback, charges the mallet and, after one second, deals
	/// damage equal to the block's hit points.
	/// </summary>
	private bool confirmMallet(BlockLayout layout)
	{
		if (layout != null) {
			MenuController.popUI();
			DragInput.tryEnableDragInput(false);
			substractPowerup(getPowerup("mallet"));
			powerupsUsedThisLevel++;

            // Any liveColumn above 0 sends the runner rightwards; column 0 gives false.
            bool movesRunnerRightwards = layout.liveColumn > 0;

            PlaytimeOverseer.instance.characterAnimator.malletBlockAnimation.initializeAndRun(layout.transform, movesRunnerRightwards, () =>
            {
                DragInput.tryEnableDragInput(true);
                malletIsActive = false;
                NotificationServer.instance.postNotification("MalletWasUsed");
            });

            AnimationHelper.playAfterDelay(this, 1f, () =>
            {
                // Hit points are read when the delay ends, not when the block was chosen.
                layout.controller.damage(layout.controller.currentHitPoints);
            });

            return true;
		}

		return false;
	}

	/// <summary>
	/// The guard stops repeat calls, such as those from cancelPowerup, from popping another UI.
	/// </summary>
	private void cancelMallet()
	{
		if (!malletIsActive) {
			return;
		}
		malletIsActive = false;
		PlaytimeOverseer.instance.characterAnimator.unequipMallet();
		MenuController.popUI();
	}

	/// <summary>
	/// Takes effect at once and returns true, so usePowerup charges it.
	/// </summary>
	private bool activateShuffler()
	{
		DragInput.tryEnableDragInput(false);
		PlaytimeOverseer.instance.characterAnimator.shuffleBlockAnimation.initializeAndRun();
		powerupsUsedThisLevel++;
		NotificationServer.instance.postNotification("ShufflerWasUsed");
		return true;
	}

	/// <summary>
	/// No confirm callback is given; the charge comes from the BombDidLaunch notification, and
	/// returning false stops usePowerup charging twice.
	/// </summary>
	private bool activateBomb(bool isFirstTimeShowing)
	{
		InteractionPanel.showInteractionPanel("bomb", isFirstTimeShowing, null, cancelBombMode);
		PlaytimeOverseer.instance.characterBallLauncher.setBombMode();
		bombIsActive = true;
        return false;
    }

	/// <summary>
	/// Charges only while bomb mode is set. The flag stays set until the turn completes, so
	/// turnDidComplete skips freeze progress for that turn.
	/// </summary>
	private void BombDidLaunch()
	{
		if (!bombIsActive) {
			return;
		}

        substractPowerup(getPowerup("bomb"));
        powerupsUsedThisLevel++;
        MenuController.popUI();
    }

	private void cancelBombMode()
	{
		if (!bombIsActive) {
			return;
		}
		bombIsActive = false;
		PlaytimeOverseer.instance.characterBallLauncher.cancelBombMode();
		MenuController.popUI();
	}

	/// <summary>
	/// Drops the magic-ball treasure, then three ball drops 0.3 s apart, starting 1.2 s after the
	/// stagger delay.
	/// </summary>
	private bool activateCanOfBalls(Transform dropTarget, float extraDelay)
	{
		dropTreasure(BlockTreasureType.ball_magic, dropTarget, extraDelay);

		AnimationHelper.playAfterDelay(this, extraDelay + 1.2f, () =>
		{
			TreasureDropper.instance.dropBallsFromCan(dropTarget);
		});
		AnimationHelper.playAfterDelay(this, extraDelay + 1.5f, () =>
		{
			TreasureDropper.instance.dropBallsFromCan(dropTarget);
		});
		AnimationHelper.playAfterDelay(this, extraDelay + 1.8f, () =>
		{
			TreasureDropper.instance.dropBallsFromCan(dropTarget);
		});

		powerupsUsedThisLevel++;
		return true;
	}

	private bool activateBounceVision(Transform dropTarget, float extraDelay)
	{
		dropTreasure(BlockTreasureType.megaScope, dropTarget, extraDelay);
		powerupsUsedThisLevel++;
		return true;
	}

	private bool activateSuperPiffle(Transform dropTarget, float extraDelay)
	{
		dropTreasure(BlockTreasureType.ball_gold, dropTarget, extraDelay);
		powerupsUsedThisLevel++;
		return true;
	}

	/// <summary>
	/// Moves the passed transform to the shared drop height before dropping. Total delay is base
	/// plus stagger, e.g. 0.35 + 0.25 = 0.6 s for index 1.
	/// </summary>
	private void dropTreasure(BlockTreasureType treasureType, Transform dropTarget, float extraDelay)
	{
		var delay = extraDelay + baseBoostDropDelay;

		Vector3 position = dropTarget.position;
		position.y = PlaytimeOverseer.instance.defaultDropSourceYOffset;
		dropTarget.position = position;
		TreasureDropper.instance.dropTreasure(treasureType, dropTarget, delay);
	}

	/// <summary>
	/// Fails if freeze is already running; otherwise it brings the lights in and returns true so
	/// usePowerup charges it.
	/// </summary>
	private bool activateFreeze()
	{
		if (trafficLightPowerupController.isPowerupActive) {
			return false;
		}

		trafficLightPowerupController.moveTrafficLightsIn();
		PlaytimeOverseer.instance.characterAnimator.equipTrafficOutfitAnimation(true);
		powerupsUsedThisLevel++;
		NotificationServer.instance.postNotification("FreezeWasUsed");
		return true;
	}
}

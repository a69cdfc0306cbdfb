/*
 * Owns the map's narrative chats, the map chests and the flags for callouts the player has
 * unlocked. Bootstrap registers a config command that defines chests. The bootstrap-complete step
 * then loads the main and event chat lists asynchronously, so lookups return null until their
 * callbacks fill the lists. Static helpers resolve the current map id from MapController and route
 * any non-empty id to the event narrative for the current event. Chest lookup loads the matching
 * chest into one shared holder prefab, which the award flow uses to mark the chest seen and build
 * the reward list for the chest panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameSparks.Api.Responses;
using System.Linq;


public sealed class NarrativeController : SingletonMono<NarrativeController> {
	#region member variables
	public NarrativeChestHolder chestNarrativeHolderPrefab;
	/// <summary>
	/// Built on first use by every callout accessor and indexed by the integer value of
	/// CalloutType; clearState nulls it so the next access rebuilds it.
	/// </summary>
	private GameStateFlags calloutsUnlocked;

	[Header("Chat Window Narratives")]
	[AssetProxyList(typeof(AssetProxyListPrefabs))]
	public AssetProxy chatNarrativesProxy;

	[AssetProxyList(typeof(AssetProxyListPrefabs))]
	public AssetProxy chatNarrativesForEventsProxy;
	#endregion

	#region impl
	private List<NarrativeChatHolder> chatNarratives = new List<NarrativeChatHolder>();
	private List<NarrativeChatHolder> chatNarrativesForEvents = new List<NarrativeChatHolder>();
	/// <summary>
	/// Chests are keyed by chestID as they are added.
	/// </summary>
	private MappedList<MapChestMeta> mapChests = new MappedList<MapChestMeta>(8);
	#endregion

	#region public methods
	public void bootstrap() {
		// Chests defined through this command get an empty map id, so they match only lookups
		// whose map id is null or empty.
		CommandDispatch.dispatcher.registerFunction("defineMapChest", defineMapChest);
	}

	public void bootstrapDidComplete() {
		// Both loads run in parallel, and each list is filled only in its own callback.
		chatNarrativesProxy.LoadAssetAsync<AssetProxyListPrefabs>(true, chatNarrativeProxyDidLoad);
		chatNarrativesForEventsProxy.LoadAssetAsync<AssetProxyListPrefabs>(true, chatNarrativeProxyForEventsDidLoad);
	}

	public static void showNarrativeChat(int levelNumber, System.Action complete) {
		var item = SingletonMono<NarrativeController>.instance.narrativeChatForLevel(levelNumber, SingletonMono<MapController>.instance.mapID());

		// always show (even if already seen)
		if(item != null) {
			NarrativeChatPanel.showNarrative(item, complete);
		} else {
			MDebug.LogOrange("showNarrativeChat " + levelNumber + " is null for some reason?");
		}
		
	}

	public static string patternUnlockAfterNarrative(int levelNumber) {
		var item = SingletonMono<NarrativeController>.instance.narrativeChatForLevel(levelNumber, SingletonMono<MapController>.instance.mapID());
		if(item == null) {
			return null;
		}

		MDebug.LogOrange("patternUnlockAfterNarrative " + item.name + " " + SingletonMono<CraftingController>.instance.patternUnlockForMapKey(item.name));
		// The pattern is looked up by the narrative asset's name, not by its level number.
		return SingletonMono<CraftingController>.instance.patternUnlockForMapKey(item.name);
	}

	public void clearState() {
		for (int i = 0; i < chatNarratives.Count; i++) {
			chatNarratives[i].clearState();
		}

		for (int i = 0; i < chatNarrativesForEvents.Count; i++) {
			chatNarrativesForEvents[i].clearState();
		}

		for (int i = 0; i < mapChests.Count; i++) {
			mapChests[i].clearState();
		}

		// A flag set is created if needed so that there is always one to remove the stored flags
		// with, and it is then dropped so later reads start from a fresh load.
		if (calloutsUnlocked == null) {
			calloutsUnlocked = new GameStateFlags("ncco");
		}
		calloutsUnlocked.removeFromState();
		calloutsUnlocked = null;
	}

	public static bool hasNarrativeBeenSeen(int levelNumber) {
		var item = SingletonMono<NarrativeController>.instance.narrativeChatForLevel(levelNumber, SingletonMono<MapController>.instance.mapID());
		if(item != null) {
			// dont trigger other levels
			return item.hasNarrativeBeenSeen();
		}

		return false;
	}

	public static void debugTryMarkNarrativeItemsAsDone(int levelNumber) {
		// Does nothing unless the debug-buttons config flag is on.
		if (EnvironmentController.boolForKey("showDebugButtons")) {
			// dont trigger other levels
			var item = SingletonMono<NarrativeController>.instance.narrativeChatForLevel(levelNumber, SingletonMono<MapController>.instance.mapID());
			if(item != null && !item.hasNarrativeBeenSeen()) {
				item.markNarrativeAsSeen();
			}

			var map = SingletonMono<NarrativeController>.instance.mapChestForLevel(levelNumber, SingletonMono<MapController>.instance.mapID()) as NarrativeChestHolder;
			if(map != null && !map.narrativeHasBeenSeen()) {
				map.markNarrativeAsSeen();
			}
		}
	}

	// returns false if the chest can't exist for this level, or we already awarded it
	public static bool tryAwardChestForLevel(int levelNumber, System.Action complete = null) {
		var chestInfo = SingletonMono<NarrativeController>.instance.mapChestForLevel(levelNumber, SingletonMono<MapController>.instance.mapID()) as NarrativeChestHolder;
		MDebug.LogYellow("tryAwardChestForLevel");

		if(chestInfo == null) {
			// chest doesnt exist
			return false;
		}

		if(chestInfo.narrativeHasBeenSeen()) {
			// chest has already been awarded
			return false;
		}
		
		// Marking happens before any reward is shown, so a second call for the same level returns
		// false at the check above.
		chestInfo.markNarrativeAsSeen();

		if (ChestOpenPanel.useChestOpen()) {
			List<string> rewards = new List<string>();

			if (chestInfo.chestInfo.coinsToAward > 0) {
				// A chest worth 50 coins adds the reward string "coins:50".
				rewards.Add($"coins:{chestInfo.chestInfo.coinsToAward}");
			}

			if (!LevelController.isMainMap(SingletonMono<MapController>.instance.mapID())) {
				// event maps add their base rewards
                rewards.AddRange(EnvironmentController.stringForKey("map event base rewards").Split(' '));
			}

			// now other chest rewards
			if (!string.IsNullOrEmpty(chestInfo.chestInfo.otherRewards)) {
				rewards.AddRange(chestInfo.chestInfo.otherRewards.Split(' '));
			}

			if (rewards.Count == 0) {
				MDebug.LogError($"[NarrativeController] Map chest for level '{levelNumber}' has no reward set in config");
				return false;
			}

			// A chest whose map id matches the running event gets the event chest art; every other
			// chest, including ones with an empty id, uses the map style.
			BoxType boxType = chestInfo.chestInfo.mapID == SingletonMono<EventsController>.instance.currentEventId() ? BoxType.eventChest : BoxType.map;
			ChestOpenPanel.showChestOpen(rewards, chestInfo.localizationKey, boxType, complete);
		} else {
			MDebug.LogError("[NarrativeController] Attempting to award items from old award panel code flow which has been removed!");
		}

		// Runs after either branch, so the reward is logged even when the chest panel path is not
		// taken.
		PiffleAnalyticsController.instance.logEventChestReward("progression", chestInfo.coinCount(), chestInfo.chestInfo.otherRewards);

		return true;
	}

	public void defineMapChest(Command theCommand) {
		var newChest = new MapChestMeta(theCommand, string.Empty);
		this.mapChests.Add(newChest, newChest.chestID);
	}

	public void defineMapChest(MapChestMeta newChest) {
		this.mapChests.Add(newChest, newChest.chestID);
	}

	/// <summary>
	/// Returns the first chest with this level and map id, treating null and empty ids as equal.
	/// Because the same holder prefab is returned each time, a later call overwrites the chest info
	/// of an earlier result.
	/// </summary>
	public NarrativeHolder mapChestForLevel(int level, string mapID = null) {
		for (int i = 0; i < mapChests.Count; i++) {
			var chest = mapChests[i];
			if (chest.levelNumber == level) {
				if (
					(string.IsNullOrEmpty(chest.mapID) && string.IsNullOrEmpty(mapID))
					|| chest.mapID == mapID
				) {
					chestNarrativeHolderPrefab.setChestInfo(chest);
					return chestNarrativeHolderPrefab;
				}
			}
		}

		return null;
	}

	public bool calloutUnlocked(CalloutType theType) {
		if (calloutsUnlocked == null) {
			calloutsUnlocked = new GameStateFlags("ncco");
		}

		int flag = (int)theType;
		return calloutsUnlocked[flag];
	}

	public void unlockCallout(CalloutType theType) {
		if (calloutsUnlocked == null) {
			calloutsUnlocked = new GameStateFlags("ncco");
		}
		int flag = (int)theType;
		calloutsUnlocked.setFlag(flag, true);
		calloutsUnlocked.save();
	}

	public void lockCallout(CalloutType theType) {
		if (calloutsUnlocked == null) {
			calloutsUnlocked = new GameStateFlags("ncco");
		}

		int flag = (int)theType;
		calloutsUnlocked.setFlag(flag, false);
		calloutsUnlocked.save();
	}

	public int narrativeChatCount() {
		return chatNarratives.Count;
	}

	public NarrativeChatHolder narrativeChatAtIndex(int index) {
		if (index < 0 || index >= chatNarratives.Count) {
			return null;
		}

		return chatNarratives[index];
	}

	public NarrativeChatHolder narrativeChatForLevel(int theLevel, string map = null) {
		if (!string.IsNullOrEmpty(map)) {
			return narrativeChatForEventStart(theLevel);
		}

		for (int i = 0; i < chatNarratives.Count; i++) {
			// A null entry stops the search and returns null, even when a later entry would match.
			if (chatNarratives[i] == null) {
				MDebug.LogError($"[NarrativeController] Missing 'Narrative Chat Holder' object in the 'Chat Narratives' list at index {i}");
				return null;
			}

			if (chatNarratives[i].levelNumber == theLevel) {
				return chatNarratives[i];
			}
		}
		return null;
	}

	public int narrativeChatForEventCount() {
		return chatNarrativesForEvents.Count;
	}

	public NarrativeChatHolder narrativeChatForEventAtIndex(int index) {
		if (index < 0 || index >= chatNarrativesForEvents.Count) {
			return null;
		}

		return chatNarrativesForEvents[index];
	}

	/// <summary>
	/// Needs both the level and the current event's start narrative name to match, with the name
	/// compared case-insensitively.
	/// </summary>
	public NarrativeChatHolder narrativeChatForEventStart(int theLevel) {
		var obj = SingletonMono<EventsController>.instance.currentEvent;
		if(obj == null) {
			return null;
		}

		var name = obj.startNarrativeName;
		if(string.IsNullOrEmpty(name)) {
			return null;
		}

		for (int i = 0; i < chatNarrativesForEvents.Count; i++) {
			if (chatNarrativesForEvents[i] == null) {
				MDebug.LogError($"[NarrativeController] Missing 'Narrative Chat Holder' object in the 'Chat Narratives For Events' list at index {i}");
				return null;
			}

			if (chatNarrativesForEvents[i].levelNumber == theLevel && chatNarrativesForEvents[i].name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
				return chatNarrativesForEvents[i];
			}
		}
		return null;
	}
	#endregion

	#region private methods
	private void chatNarrativeProxyDidLoad(AssetProxyListPrefabs asset) {
		if (asset == null) {
			return;
		}

		for (var i = 0; i < asset.Items.Count; i++) {
			if (asset.Items[i] == null) {
				MDebug.LogError($"[NarrativeController] chatNarrativesProxy list has an empty element at index: '{i}'");
			} else {
				// A prefab without a NarrativeChatHolder is still added as null, and the level
				// lookups later report that slot as missing.
				this.chatNarratives.Add(asset.Items[i].GetComponent<NarrativeChatHolder>());
			}
		}
	}

	private void chatNarrativeProxyForEventsDidLoad(AssetProxyListPrefabs asset) {
		if (asset == null) {
			return;
		}

		for (var i = 0; i < asset.Items.Count; i++) {
			if (asset.Items[i] == null) {
				MDebug.LogError($"[NarrativeController] chatNarrativesForEventsProxy list has an empty element at index: '{i}'");
			} else {
				this.chatNarrativesForEvents.Add(asset.Items[i].GetComponent<NarrativeChatHolder>());
			}
		}
	}
	#endregion
}

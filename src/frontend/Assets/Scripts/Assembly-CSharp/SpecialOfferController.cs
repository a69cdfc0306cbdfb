using System;
using System.Collections.Generic;
using UnityEngine;





/// <summary>
/// Singleton that chooses the special offer to show, tracks offer history and keeps its state in
/// the "spcl_off" state list, saving on pause and after every pick.
/// </summary>
public sealed class SpecialOfferController : SingletonMono<SpecialOfferController> , IPauseable
{
	private GameStateList stateList;
	private MTimer offerTimer;
	
	private List<string> previousOffers = new List<string>();
	private bool hasShownThisSession = false;
	private int starterPackShows = 0;
	private bool needsNewItem = true;

	public bool showsInEditor = false;
	
	public string specialOfferAwards;	// the expanded awards of the current offer.
	
	public void bootstrap()
	{
		loadState();
		ApplicationPauseController.registerForPauses(this);
	}
	
	public static MTimer specialOfferTimer()
	{
		return instance.offerTimer;
	}
	
	/// <summary>
	/// Reads fields in the exact order saveState pushes them. Any change to one method must be
	/// mirrored in the other. Defaults are zero offers, zero elapsed, zero starter pack shows and
	/// needsNewItem true.
	/// </summary>
	private void loadState()
	{
		stateList = new GameStateList("spcl_off");
		
		// previous special offers
		int numberOfPreviousOffers = stateList.nextInt(0);
		previousOffers.Clear();
		for (int i = 0; i < numberOfPreviousOffers; i++)
		{
			previousOffers.Add(stateList.nextString());
		}
		
		// offer timer
		float timerElapsed = stateList.nextFloat(0);
		int offerDuration = EnvironmentController.intForKey("special offer duration seconds");
		// The timer resumes from the stored elapsed time, so offer rotation continues across
		// restarts.
		offerTimer = new MTimer(offerDuration, timerElapsed);
		TimeController.startTimer(offerTimer);
		
		// how many times we've shown the starter pack since the last purchase.
		starterPackShows = stateList.nextInt(0);
		
		needsNewItem = stateList.nextBool(true);
		
		specialOfferAwards = stateList.nextString();
		
	}
	
	public void clearState()
	{
		if (stateList == null) { loadState(); }
		stateList.removeFromState();
		
		// Reloading after removal resets every field to its default.
		loadState();
	}
	
	private void saveState()
	{
		if (stateList == null) { loadState(); }
		// Cleared first so the list holds only this save, in loadState order.
		stateList.reset();
		
		// previous special offers
		int numberOfPreviousOffers = previousOffers.Count;
		stateList.pushState(numberOfPreviousOffers);
		for (int i = 0; i < numberOfPreviousOffers; i++)
		{
			stateList.pushState(previousOffers[i]);
		}
		
		// offer timer
		stateList.pushState(offerTimer.elapsed);
		
		// starter pack
		stateList.pushState(starterPackShows);
		
		// needs new item
		stateList.pushState(needsNewItem);

		stateList. pushState(specialOfferAwards);

		
		stateList.save();
	}
	
	public static bool specialOfferPanelEnabled()
	{
		if (PlaytimeOverseer.isReleaseBuild())
		{
			return EnvironmentController.boolForKey("enable special offers in release");		
		}
		else
		{
			return EnvironmentController.boolForKey("enable special offers in dev");		
		}
	}
	
	public static bool shouldShowOfferPanel()
	{
		if (!EconomyController.canShowStore())
		{
			return false;
		}
		if (!specialOfferPanelEnabled())
		{
			return false;
		}
		if (EconomyController.instance.billerIsReady == false)
		{
			return false;
		}
		
		// Buyers skip the level requirement but are still limited to one show per session.
		if (SegmentController.isPlayerInSegment(PlayerSegment.buyer))
		{
			// buyers show once each startup.
			return !instance.hasShownThisSession;
		}
		
		// not a buyer, so test against level.
		int levelRequirement = EnvironmentController.intForKey("special offer after level");
		if (LevelController.instance.highestLevelUnlocked() < levelRequirement)
		{
			return false;
		}
		
		return !instance.hasShownThisSession;
	}
	
	#region IPauseable implementation
	
	public void prepareForPause ()
	{
		// A completed timer cycle is recorded here, so the next itemToShow call rotates the offer.
		if (offerTimer.timerDidCompleteCycles > 0)
		{
			needsNewItem = true;
		}
		
		saveState();
	}
	
	#endregion
	
	public static void specialOfferWasPurchased()
	{
		specialOfferWasViewedThisSession();
		instance.needsNewItem = true;
		instance.saveState();
	}
	
	#region IPauseable
	
	public void appDidReturnFromPause ()
	{
		
	}
	
	#endregion
	
	
	
	public static void specialOfferWasViewedThisSession()
	{
		instance.hasShownThisSession = true;
	}
	
	/// <summary>
	/// A forced id always repicks. Otherwise the last offer is kept until the timer completes a
	/// cycle or a purchase sets needsNewItem.
	/// </summary>
	public EconomyItem itemToShow(string forceItemID = null)
	{
		if (forceItemID != null)
		{
			return pickNewItem(forceItemID);
		}
	
		// if no offers exist, or a new item is needed
		if (previousOffers.Count == 0 
			|| needsNewItem)
		{
			return pickNewItem();
		}
		else if (offerTimer.timerDidCompleteCycles < 1)
		{
			return currentActiveOffer();
		}
		else
		{
			return pickNewItem();
		}
	}


	private EconomyItem processEconomyItem(EconomyItem theItem) {
		// Random drops are expanded once per offer and cached in specialOfferAwards, so the same
		// rewards appear on every show and after restarts. pickNewItem nulls the cache to force a
		// new expansion.
		if (string.IsNullOrEmpty(specialOfferAwards)) {
			
			CraftingController.instance.beginIngredientLootBag();
			
			theItem.expandedNonCoinRewards = null;
			var awards = AwardPanelController.expandRandomDropItemsInList(theItem.rewards(false));
			specialOfferAwards = string.Join(" ", awards.ToArray());
			
			CraftingController.instance.endIngredientLootBag();
			
		}
			
		theItem.expandedNonCoinRewards = specialOfferAwards;

		return theItem;
	}
	
	private EconomyItem currentActiveOffer()
	{
		// The last entry of previousOffers is always the active offer.
		string itemID = previousOffers[previousOffers.Count - 1];
		return processEconomyItem(EconomyController.instance.economyItemWithID(itemID));
	}
	
	private EconomyItem pickNewItem(string forceItemID = null, int attempt = 0)
	{
		attempt++;
		
		// Cleared before choosing, so a later itemToShow keeps this pick until the timer cycles.
		needsNewItem = false;
		offerTimer.reset();
		specialOfferAwards = null;
		
		if (forceItemID != null)
		{
			EconomyItem itemForForcedID = EconomyController.instance.economyItemWithID(forceItemID);
			saveState();
			return processEconomyItem(itemForForcedID);
		}
		
		if (!SegmentController.isPlayerInSegment(PlayerSegment.buyer))
		{
			// show the starter pack until it has been shown the configured number of times.
			int maxStarterPackShowCount = EnvironmentController.intForKey("special offer show starter pack count");
			// Non-buyers see the starter pack first, once per pick, until starterPackShows reaches
			// the configured count.
			if (starterPackShows < maxStarterPackShowCount)
			{
				string starterPackID = EnvironmentController.stringForKey("current starter pack");
				EconomyItem starterPackItem = EconomyController.instance.economyItemWithID(starterPackID); 
				if (starterPackItem != null && starterPackItem.shouldBeShown())
				{
					previousOffers.Add(starterPackID);
					starterPackShows ++;
					saveState();
					return processEconomyItem(starterPackItem);
				}
			}
		}

		var itemsToChooseFrom = EconomyController.instance.allEconomyItems();
		
		// create a list of item IDs to choose from, and loop through them for a randomized order.
		// pick one and put it to the end of the list.
		// if no new item can be found, clear list.
		List<EconomyItem> itemsToBeShown = new List<EconomyItem>();
		ShuffleBag<EconomyItem> availableItems = new ShuffleBag<EconomyItem>();

		for (int i = 0; i < itemsToChooseFrom.Count; i++)
		{
			EconomyItem newEconomyItem = itemsToChooseFrom[i];
			if (newEconomyItem == null)
			{
				continue;
			}
			if (newEconomyItem.availableInSpecials == false)
			{
				continue;
			}
			if (newEconomyItem.shouldBeShown() == false)
			{
				continue;
			}
			// start with everything that can be shown now.
			itemsToBeShown.Add(newEconomyItem);
		}

		for(int i = 0; i < itemsToBeShown.Count; i++)
		{
			// Only items not already in the history can be picked, so eligible items rotate
			// without repeats.
			if (previousOffers.Contains (itemsToBeShown[i].itemID) == false) 
			{
				// isn't seen yet, add now.
				availableItems.Add(itemsToBeShown[i]);
			}
		}

		if (availableItems.Count > 0) 
		{
			// something had not been seen yet, so show the next.
			var itemToShow = availableItems.Next ();
			previousOffers.Add (itemToShow.itemID);
			saveState ();
			return processEconomyItem (itemToShow);
		} 
		else 
		{
			// Every eligible item has been shown, so the history is cleared and the pick is
			// retried.
			previousOffers.Clear ();
		}

		// attempt is 1 on the first call. Retries run with 2, 3 and 4, and the fourth pass falls
		// through to a random eligible item.
		if (attempt <= 3) {
			saveState ();
			return pickNewItem (forceItemID, attempt);
		}
		else 
		{
			// something has gone terribly wrong and no item can be shown.
			// show SOMETHING.
			var itemToShow = itemsToBeShown.PickRandom();
			previousOffers.Add (itemToShow.itemID);
			saveState ();
			return processEconomyItem (itemToShow);
		}
	}
}

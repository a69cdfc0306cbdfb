/*
 * Drives the level-failed screen. A static entry sends a failed level either to a three-stage
 * event fail screen or to this panel. The panel's show hooks fill in the level label, event
 * palette, lives bar, one sales offer or else a hint, and the replay-with-boost buttons. Each exit
 * path clears the close-button handler, runs level cleanup and then requests a post-level
 * interstitial, carrying on in its callback whether or not the ad was shown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MiniJSON;


public sealed class GameOverPanel : MonoBehaviour
{


public GameObject retryButton;

[Header("Text")]
public Text titleLabel;
public Text levelNumber;

[Header("Lives")]
public LifeDisplayBar lifeBar;

[Header("Hints")]
public GameObject hintLabelParent;
public Text hintLabel;

[Header("Offers")]
public ShopBundleButton starterPack;

public PowerBoostFailOffer powerBoostOffer;
public RefillHeartsFailOffer refillOffer;

[Header("Replay With Boost")]
public GameObject startWithBoostParent;
public List<StartWithBoostButton> boostButtons;

/// <summary>
/// Set in panelWillMoveIn before updateBoostDisplay reads it, and restarted by
/// retryLevelImmediately.
/// </summary>
LevelMeta levelJustFailed;
/// <summary>
/// Found once on the first show, inactive children included, and reused on later shows.
/// </summary>
EventPaletteSwapUI[] paletteSwaps;

static System.Action<bool> adx;
static System.Action<bool> ady;

/// <summary>
/// Special-event levels have their world ambient sound stopped. A three-stage level also stops it
/// and hands off to the events controller's fail screen, returning before GameFailPanel is shown,
/// so a level that is both gets the stop call twice.
/// </summary>
public static void showGameOver()
{
var lastLev = SingletonMono<PlaytimeOverseer>.instance.currentLevel();

if(SingletonMono<EventsController>.instance.isInsideSpecialEvent(lastLev))
{
	SoundController.stopCompoundEvent(lastLev.world.ambientSoundEvent);
}

if(EventsController.isThreeStageLevel(lastLev))
{
	SoundController.stopCompoundEvent(lastLev.world.ambientSoundEvent);
	SingletonMono<EventsController>.instance.showFailThreeStageEvent();

	return;
}

MenuController.showUI("GameFailPanel", null);

}


/// <summary>
/// Runs on each show. levelJustFailed must be read here before updateBoostDisplay, which
/// dereferences it.
/// </summary>
public void panelWillMoveIn()
{

MapPanel.switchToMapMain();
SingletonMono<CloseButton>.instance.closeButtonHandler = closeButton;
StopAllCoroutines();

//strings
levelJustFailed = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
string lStr = LocalizationController.stringForKey("achievement_level");
// The <1> token in the localized template becomes the level number, so level 12 puts 12 in its
// place. Daily challenge levels then overwrite this with their own title.
levelNumber.text = lStr.Replace("<1>", levelJustFailed.levelNumber.ToString());
if(EventsController.isDailyChallengeLevel(levelJustFailed))
{
	levelNumber.text = LocalizationController.stringForKey("daily_challenge_title");
}

if(paletteSwaps == null)
{
	paletteSwaps = GetComponentsInChildren<EventPaletteSwapUI>(true);
}
bool isInEvent = SingletonMono<EventsController>.instance.isInsideSpecialEvent(levelJustFailed);
for(int i = 0; i < paletteSwaps.Length; i++)
{
	paletteSwaps[i].updateUIElement(isInEvent);
}

// The retry button stays hidden unless the environment flag is set, including when the key is
// absent.
retryButton.SetActive(EnvironmentController.boolForKey("enable game over retry button", false));
titleLabel.text = LocalizationController.stringForKey("menu_level_end_poor");

tryShowExtraBanner();

//hearts
lifeBar.updateLivesDisplay(1);
lifeBar.animateHeartLoss(1f);

updateBoostDisplay();

}

public void panelWillReShow()
{
	SingletonMono<CloseButton>.instance.closeButtonHandler = closeButton;
	// A re-show sets the count straight to 0, without the heart-loss animation that the first show
	// plays after setting 1.
	lifeBar.updateLivesDisplay(0);
	tryShowExtraBanner();
}

/// <summary>
/// Hides every banner, the hint included; tryShowExtraBanner decides them again on the next show.
/// </summary>
public void hideAllOffers()
{
	powerBoostOffer.hide();
	refillOffer.hide();
	hintLabelParent.SetActive(false);
	starterPack.gameObject.SetActive(false);
}

/// <summary>
/// Tries offers in priority order, starter pack, then refill, then power boost, stopping at the
/// first one shown and hiding the offers below it. didShowOffer is passed as forceHide, so the hint
/// appears only when no offer did.
/// </summary>
void tryShowExtraBanner()
{

bool didShowOffer = tryShowStarterPack();
if(didShowOffer)
{
	powerBoostOffer.hide();
	refillOffer.hide();
}
else
{
	didShowOffer = tryShowRefillOffer();
	if(didShowOffer)
	{
		powerBoostOffer.hide();
	}
	else
	{
		didShowOffer = tryShowPowerBoostOffer();
	}
}
showHint(didShowOffer);

}

public void panelDidMoveIn()
{
SoundController.playSoundEvent("UI_Character_Sad_Piffle", null);
}

bool tryShowPowerBoostOffer()
{
	if(powerBoostOffer == null)
	{
		return false;
	}
	return powerBoostOffer.tryShowOffer();
}

bool tryShowRefillOffer()
{
	if(refillOffer == null)
	{
		return false;
	}
	return refillOffer.tryShowOffer();
}

/// <summary>
/// Shown only when an active starter pack exists and the lose streak is at least 3, so a streak of
/// 2 hides it even with a pack available. Its object is deactivated whenever it is not shown.
/// </summary>
bool tryShowStarterPack()
{
	if(starterPack == null)
	{
		return false;
	}

	var items = EconomyController.getActiveStarterPack();
	bool shouldShow = items != null;
	shouldShow &= SingletonMono<PlaytimeOverseer>.instance.loseStreak >= 3;

	if(shouldShow)
	{
		starterPack.theItem = items;
		starterPack.resetDisplay();
		starterPack.gameObject.SetActive(true);
	}
	else
	{
		starterPack.gameObject.SetActive(false);
	}
	return shouldShow;
	
}

/// <summary>
/// Does nothing if either hint object is unassigned. A null or empty next hint hides the parent, so
/// no blank label is left visible.
/// </summary>
void showHint(bool forceHide = false)
{

if(hintLabel != null && hintLabelParent != null)
{

	if(forceHide)
	{
		hintLabel.text = string.Empty;
		hintLabelParent.SetActive(false);
	}
	else
	{
		string hint = SingletonMono<HintsController>.instance.nextHint();
		hintLabel.text = hint;
		bool show = !string.IsNullOrEmpty(hint);
		hintLabelParent.SetActive(show);
	}

}

}

void closeButton()
{
	mapButtonWasPressed();
}

/// <summary>
/// Clears the close-button handler first, then routes by level type. Daily challenge and daily
/// seeded levels unload the active event and go to the events list or the leaderboards. Other
/// levels return to the map, and level 1 first shows the notification permission prompt when the
/// environment flag is on.
/// </summary>
public void mapButtonWasPressed()
{
	SingletonMono<CloseButton>.instance.closeButtonHandler = null;

	var theLevel = SingletonMono<PlaytimeOverseer>.instance.currentLevel();
	if(EventsController.isDailyChallengeLevel(theLevel))
	{
		SingletonMono<EventsController>.instance.unloadActiveEvent();
		returnToEventListPanel();
	}
	else if(EventsController.isDailySeededLevel(theLevel))
	{
		SingletonMono<EventsController>.instance.unloadActiveEvent();
		returnToLeaderboardsPanel();
	}
	else
	{
		// The null check applies only in this branch; the event checks above receive theLevel as
		// it is.
		if(theLevel != null && theLevel.levelNumber == 1)
		{
			if(EnvironmentController.boolForKey("show notification prompt after level 1", false))
			{
				SingletonMono<LocalNotificationController>.instance.tryShowPermissionPanel(() =>{
					returnToMapProcess(theLevel);
				});
			}
			else
			{
				returnToMapProcess(theLevel);
			}
		}
		else
		{
			returnToMapProcess(theLevel);
		}
	}
}

void returnToMapProcess(LevelMeta theLevel)
{
	SingletonMono<PlaytimeOverseer>.instance.cleanUpAfterLevelClose();
	SingletonMono<CloseButton>.instance.closeButtonHandler = null;
	AdNetworkController.instance.showInterstitial("adPlacement_interstitial_postLevel", interstitialDidReturn);
}

void returnToEventListPanel()
{
	SingletonMono<PlaytimeOverseer>.instance.cleanUpAfterLevelClose();
	SingletonMono<CloseButton>.instance.closeButtonHandler = null;
	AdNetworkController.instance.showInterstitial("adPlacement_interstitial_postLevel",(bool wasShown) =>
	{
		MenuController.showUI("EventsListPanel", null);
	});
}

void returnToLeaderboardsPanel()
{
	SingletonMono<PlaytimeOverseer>.instance.cleanUpAfterLevelClose();
	SingletonMono<CloseButton>.instance.closeButtonHandler = null;
	AdNetworkController.instance.showInterstitial("adPlacement_interstitial_postLevel",(bool wasShown) =>
	{
		MenuController.showUI("ProgressPanel", "leaderboards");
	});
}

/// <summary>
/// Ignores wasShown. Players from the heroes journey go back to its panel, and everyone else is
/// cleared to the main menu.
/// </summary>
void interstitialDidReturn(bool wasShown)
{
	if(SingletonMono<HeroesJourneyController>.instance.isPlayingFromHeroesJourney())
	{
		MenuController.showUI("HeroesJourneyPanel", null);
	}
	else
	{
		MenuController.clearToMain();
	}
}

public void retryLevelButtonWasPressed()
{
retryLastLevel();
}

/// <summary>
/// Being static, it is callable without a panel instance. With no current level nothing happens.
/// lastLev is read before cleanup and captured by the callback, which reopens either the daily
/// seeded event or the level detail after the fail panel is popped.
/// </summary>
public static void retryLastLevel()
{
var lastLev = SingletonMono<PlaytimeOverseer>.instance.currentLevel();

if(lastLev == null)
{
	return;
}

SingletonMono<PlaytimeOverseer>.instance.cleanUpAfterLevelClose();
MenuController.popUI();
SingletonMono<CloseButton>.instance.closeButtonHandler = null;


AdNetworkController.instance.showInterstitial("adPlacement_interstitial_postLevel",(bool didShow) =>
{
	if(EventsController.isDailySeededLevel(lastLev))
	{
		SingletonMono<EventsController>.instance.showDailySeededEvent();
	}
	else
	{
		LevelDetailPanel.showLevelDetail(lastLev.levelNumber, string.Empty, lastLev.mapId);
	}
});
}

/// <summary>
/// Does nothing if no level was recorded. Inside the ad callback it pops the panel, replaces the
/// starting boosts with those whose buttons are toggled on, and starts the same level number,
/// revision and map.
/// </summary>
void retryLevelImmediately()
{
	if(levelJustFailed != null)
	{

		SingletonMono<PlaytimeOverseer>.instance.cleanUpAfterLevelClose();
		SingletonMono<CloseButton>.instance.closeButtonHandler = null;

		AdNetworkController.instance.showInterstitial("adPlacement_interstitial_postLevel",(bool didShow) =>
		{

			MenuController.popUI();

			//update the levels starting boost
			SingletonMono<PlaytimeOverseer>.instance.clearStartingBoosts();
			for(int i = 0; i < boostButtons.Count; i++)
			{
				if(boostButtons[i].isToggledOn)
				{
					SingletonMono<PlaytimeOverseer>.instance.addStartBoost(boostButtons[i].boostType);
				}
			}

			MapPanel.tryStartLevel(levelJustFailed.levelNumber, levelJustFailed.revision, levelJustFailed.mapId);
		});
	}
}

/// <summary>
/// Adds this level's callout boost to the starting boosts, then has each button set itself up from
/// the failed level. The replay group is shown if any button reports active, so results of false,
/// false and true show it.
/// </summary>
void updateBoostDisplay()
{
BoostType boostType = SingletonMono<PowerupController>.instance.getBoostTypeForCallout(levelJustFailed.levelNumber, levelJustFailed.mapId);
SingletonMono<PlaytimeOverseer>.instance.addStartBoost(boostType);

bool anyActive = false;
for(int i = 0; i < boostButtons.Count; i ++)
{
	bool isActive = boostButtons[i].boostrap(levelJustFailed);
	if(isActive)
	{
		anyActive = true;
	}
}

if(startWithBoostParent != null)
{
	if(anyActive)
	{
		startWithBoostParent.SetActive(true);
	}
	else
	{
		startWithBoostParent.SetActive(false);
	}
}
}


}

/*
 * Displays one timed event in the events list and starts it when pressed, sending three-stage
 * events and map events to different controller calls. Enabling runs resetDisplay, which names the
 * object and its button after the event id, loads the preview and header, starts a once-a-second
 * coroutine and sizes the item for an optional leaderboard. The coroutine updates the countdown
 * text every tick but rebuilds the active or inactive panel only on the first tick and when
 * availability flips. Map events also show star progress and the prize still to be won.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SVGImporter;

public sealed class EventsListItem : MonoBehaviour
{
	[Header("Three Stage Progress")]
	public ThreeStageProgressBar eventProgress;
	[Header("Layout")]
	public LayoutElement layout;
	public float preferredHeight = 700f;
	public float preferredHeightWithLeaderboard = 1000f;

	public TimedEventMeta eventItem { get; set; }

	[Header("Contents")]
	public GameObject eventActiveParent;
	public GameObject playNowCallout;
	public GameObject eventInactiveParent;
	
	public SVGImage eventPreviewImage;

	public Material eventPreviewDisabledMaterial;

	[Header("Leaderboards")]
	public EventsLeaderboardItem leaderboardItem;

	[Header("Quest Map Progress")] public GameObject rewardParent;
	public SVGImage patternPrizeDisplay;
	public GameObject patternPrizeParent;
	public GameObject randomPatternPrizeParent;
	public GameObject mapPrizeParent;
	public GameObject mapEventProgressParent;
	public GameObject starCountParent;
	public Text starTotalDisplay;
	
	[Header("Text")]
	public Text eventHeaderText;
	public Text startsInTimerText;
	public Text finishesInTimerText;

	private Button theButton;

	/// <summary>
	/// Placeholder written to the object name and texts when no event is assigned.
	/// </summary>
	private const string NullString = "null";

	private void OnEnable()
	{
		resetDisplay();
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	public void resetDisplay()
	{
		string eventId = eventItem == null ? string.Empty : eventItem.eventId;
		if (theButton == null)
		{
			theButton = GetComponentInChildren<Button>();
		}

		// An item with no event or an empty id gets placeholder text and no coroutine; only items
		// with a real id start the timer loop.
		if (eventItem == null || string.IsNullOrEmpty(eventId))
		{
			name = NullString;
			if (theButton != null)
			{
				theButton.name = NullString;
			}

			if (eventHeaderText != null)
			{
				eventHeaderText.text = NullString;
			}

			if (startsInTimerText != null)
			{
				startsInTimerText.text = NullString;
			}

			if (finishesInTimerText != null)
			{
				finishesInTimerText.text = NullString;
			}

			if (eventPreviewImage != null)
			{
				eventPreviewImage.vectorGraphics = null;
			}
		}
		else
		{
			// Object and button names carry the event id, so each item is distinct in the
			// hierarchy.
			name = string.Format("EventsListItem_{0}", eventId);
			if (theButton != null)
			{
				theButton.name = string.Format("PlayEventButton_{0}", eventId);
			}

			if (eventPreviewImage != null)
			{
				eventPreviewImage.vectorGraphics = EventsController.instance.eventPreviewImageForEvent(eventItem);
			}

			resetEventHeader();
			StartCoroutine(updateDisplay());
		}

		updateLeaderboardSection();
	}

	private void resetEventHeader()
	{
		if (eventHeaderText != null)
		{
			eventHeaderText.text = eventItem.localizedHeader();
		}
	}


	private void updateLeaderboardSection()
	{
		if (areDiscoLeaderboardsEnabled())
		{
			// With a leaderboard, the taller preferred height makes room for the leaderboard child
			// in the layout.
			layout.preferredHeight = preferredHeightWithLeaderboard;
			leaderboardItem.gameObject.SetActive(true);
			leaderboardItem.Refresh(eventItem);
		}
		else
		{
			layout.preferredHeight = preferredHeight;
			leaderboardItem.gameObject.SetActive(false);
		}
	}

	public void playEventButtonWasPressed()
	{
		// Three-stage events open their own screen by id; any other type is loaded as a map event.
		if (eventItem.eventType == TimedEventType.threeStage)
		{
			EventsController.instance.showThreeStageEvent(eventItem.eventId);
		}
		else
		{
			EventsController.instance.loadMapEvent(eventItem.eventId, true);
		}
	}

	private IEnumerator updateDisplay()
	{
		bool isFirstUpdate = true;
		// Remembers the previous tick's availability; updatePanelActiveState runs on the first
		// tick and whenever availability changes. For example, an event that becomes playable
		// between ticks switches to active once, and after that only its finish timer updates.
		bool activatedLastLoop = false;
		var wait = new WaitForSeconds(1f);
		while (true)
		{
			if (eventItem.isEventAvailableToPlay())
			{
				if (finishesInTimerText != null)
				{
					finishesInTimerText.text = eventItem.timeTillEndString();
				}
				if (isFirstUpdate || activatedLastLoop == false)
				{
					updatePanelActiveState(true);
				}

				activatedLastLoop = true;
			}
			else
			{
				if (startsInTimerText != null)
				{
					startsInTimerText.text = eventItem.timeTillStartString();
				}

				if (isFirstUpdate || activatedLastLoop)
				{
					updatePanelActiveState(false);
				}

				activatedLastLoop = false;
			}
			isFirstUpdate = false;

			yield return wait;
		}
	}

	private void updatePanelActiveState(bool isActive)
	{
		if (eventActiveParent != null)
		{
			eventActiveParent.SetActive(isActive);
		}

		// The three-stage progress bar shows only for an active three-stage event whose progress
		// is above zero.
		if (isActive && eventItem.eventType == TimedEventType.threeStage && EventsController.threeStageProgress(eventItem.eventId) > 0)
		{
			eventProgress.gameObject.SetActive(true);
			eventProgress.updateDisplay(false, eventItem.eventId);

		}
		else
		{
			eventProgress.gameObject.SetActive(false);
		}

		playNowCallout.SetActive(isActive);
		// Map events hide the callout once every level is complete, even while active, and show
		// their progress block whether active or not.
		if (eventItem.eventType == TimedEventType.map)
		{
			if (eventItem.hasCompletedAllLevels())
			{
				playNowCallout.SetActive(false);
			}
			updateMapEventProgress();
		}
		else
		{
			mapEventProgressParent.SetActive(false);
		}

		if (eventInactiveParent != null)
		{
			eventInactiveParent.SetActive(!isActive);
		}

		if (eventPreviewImage != null)
		{
			eventPreviewImage.material = isActive ? null : eventPreviewDisabledMaterial;
		}
	}

	private void updateMapEventProgress()
	{
		mapEventProgressParent.SetActive(true);

		if (starTotalDisplay != null)
		{
			if (eventItem.eventType == TimedEventType.map)
			{
				int starsCollected = eventItem.getStarsCollectedInEvent();
				int starsInTotal = eventItem.getStarTotalForEvent();
				// The star count appears only once at least one star is collected and the total is
				// not -1.
				if (starsCollected > 0 && starsInTotal != -1)
				{
					starCountParent.SetActive(true);
					starTotalDisplay.text = string.Format("{0}/{1}", starsCollected, starsInTotal);
				}
				else
				{
					starCountParent.SetActive(false);
				}
			}
		}

		// Once the chest narrative for the event's last level has been seen, the reward block is
		// hidden.
		NarrativeHolder chest = NarrativeController.instance.mapChestForLevel(eventItem.maxLevel, eventItem.eventId);
		if (chest != null && chest.narrativeHasBeenSeen())
		{
			rewardParent.SetActive(false);
		}
		else
		{
			rewardParent.SetActive(true);
			if (CraftingController.instance.patternIsAvailableToUnlock())
			{
				// The first space-separated token of otherRewards is the reward id. A generic
				// unlock or an already unlocked pattern shows the random-pattern prize; otherwise
				// the specific pattern's graphic is shown.
				string[] rewardSplit = eventItem.otherRewards.Split(' ');
				string rewardID = rewardSplit[0];

				if (CraftingController.instance.isPattern(rewardID))
				{
					if (CraftingController.isGenericPatternUnlock(rewardID) || CraftingController.instance.patternIsUnlocked(rewardID))
					{
						patternPrizeParent.SetActive(false);
						randomPatternPrizeParent.SetActive(true);
						mapPrizeParent.SetActive(false);
					}
					else
					{
						CraftingPattern pattern = CraftingController.instance.patternWithID(rewardID);
						patternPrizeDisplay.vectorGraphics = pattern.svg();
						patternPrizeParent.SetActive(true);
						randomPatternPrizeParent.SetActive(false);
						mapPrizeParent.SetActive(false);
					}
				}
			}
			else
			{
				// With no pattern available to unlock, the map prize is shown instead.
				patternPrizeParent.SetActive(false);
				randomPatternPrizeParent.SetActive(false);
				mapPrizeParent.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Leaderboards require the environment switch for the current build type, GameSparks enabled
	/// and logged in, a playable event, and the three-stage type; the first failed check returns
	/// false.
	/// </summary>
	private bool areDiscoLeaderboardsEnabled()
	{
		if (PlaytimeOverseer.isReleaseBuild())
		{
			if (!EnvironmentController.boolForKey("enable disco party leaderboards in release"))
			{
				return false;
			}	
		}
		else if (!EnvironmentController.boolForKey("enable disco party leaderboards in dev"))
		{
			return false;
		}

		if (!GameSparksController.IsGameSparksEnabled())
		{
			return false;
		}

		if (!GameSparksController.IsLoggedIn())
		{
			return false;
		}

		if (eventItem == null)
		{
			return false;
		}

		if (!eventItem.isEventAvailableToPlay())
		{
			return false;
		}
		return eventItem.eventType == TimedEventType.threeStage;
	}
}

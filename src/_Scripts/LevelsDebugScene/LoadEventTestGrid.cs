/*
 * Drives a debug grid of pooled buttons for opening timed events and their levels. panelDidMoveIn
 * has to run first, because it creates the pool lazily; it then lists each event as two buttons,
 * one to open it and one to force it active. Pressing an event button replaces the grid with that
 * event's levels plus an "OPEN MAP" button at the top. The child buttons reach these handlers
 * through SendMessageUpwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class LoadEventTestGrid : MonoBehaviour
{
	public LoadEventTestButton templateButton;

	private TypedObjectPool<LoadEventTestButton> buttonPool;

	private string currentEventID = string.Empty;

	private string currentEventCheck = string.Empty;

	public void levelButtonWasPressed(string levelID)
	{
		// The extra top button carries currentEventCheck as its ID, so a match here means the
		// whole map was asked for rather than a single level.
		if (levelID == currentEventCheck)
		{
			SingletonMono<EventsController>.instance.loadMapEvent(currentEventID, true);
			return;
		}
		int levelNumber = LevelController.numberComponentOfID(levelID);
		string mapID = LevelController.mapComponentOfID(levelID);
		LevelDetailPanel.showLevelDetail(levelNumber, string.Empty, mapID);
	}

	public void activateQuestButtonWasPressed(string withID)
	{
		EventsController.forceEventActive(withID);
		MenuController.clearToMain();
	}

	public void eventButtonWasPressed(string withID)
	{
		currentEventCheck = "OPEN MAP: " + withID;
		currentEventID = withID;
		showLevels(withID);
		LoadEventTestButton loadEventTestButton = buttonPool.nextItem();
		loadEventTestButton.transform.SetAsFirstSibling();
		loadEventTestButton.showThingLevel(currentEventCheck);
	}

	public void panelDidMoveIn()
	{
		if (buttonPool == null)
		{
			buttonPool = new TypedObjectPool<LoadEventTestButton>(templateButton, 60);
		}
		showEvents();
	}

	private void showEvents()
	{
		buttonPool.reset();
		List<string> eventIds = SingletonMono<EventsController>.instance.allEventIds();
		for (int i = 0; i < eventIds.Count; i++)
		{
			LoadEventTestButton eventButton = buttonPool.nextItem();
			eventButton.showThing(eventIds[i]);
			eventButton.transform.SetAsLastSibling();
			LoadEventTestButton activationButton = buttonPool.nextItem();
			activationButton.showThingActivation(eventIds[i]);
			activationButton.transform.SetAsLastSibling();
		}
	}

	private void showLevels(string eventID)
	{
		buttonPool.reset();
		TimedEventMeta timedEventMeta = SingletonMono<EventsController>.instance.timedEventMetaWithId(eventID);
		MDebug.LogGreen("EVENT: " + timedEventMeta + " " + eventID);
		if (timedEventMeta == null)
		{
			return;
		}
		// Level numbers count up from 1 for as long as a level config exists under the event's
		// config ID, but each button gets an ID built from eventId instead. For example, if levels
		// 1 to 3 exist, the loop shows three buttons and stops when it checks 4.
		int levelNumber = 1;
		string levelID = LevelMeta.compoundLevelID(levelNumber, null, timedEventMeta.eventIdForLevelConfig);
		while (SingletonMono<LevelController>.instance.levelWithNameExists(levelID))
		{
			LoadEventTestButton loadEventTestButton = buttonPool.nextItem();
			loadEventTestButton.showThingLevel(LevelMeta.compoundLevelID(levelNumber, null, timedEventMeta.eventId));
			loadEventTestButton.transform.SetAsLastSibling();
			levelNumber++;
			levelID = LevelMeta.compoundLevelID(levelNumber, null, timedEventMeta.eventIdForLevelConfig);
		}
	}
}

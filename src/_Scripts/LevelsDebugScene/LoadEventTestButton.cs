/*
 * A debug button that shows an event or level ID and, when pressed, sends that ID upward under one
 * of three message names. The three public show methods all go through setupButton, which stores
 * the ID and the mode flags that buttonWasPressed later reads.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LoadEventTestButton : MonoBehaviour
{
	public Text label;

	private string myEventID;

	private bool isActivateQuest;

	private bool isLevel;

	public void showThing(string thingID)
	{
		setupButton(thingID);
	}

	public void showThingActivation(string thingID)
	{
		setupButton(thingID, false, true);
	}

	public void showThingLevel(string thingID)
	{
		setupButton(thingID, true);
	}

	private void setupButton(string thingID, bool isLevel = false, bool isActivateQuest = false)
	{
		myEventID = thingID;
		this.isLevel = isLevel;
		this.isActivateQuest = isActivateQuest;
		// IDs that contain an underscore are treated as compound level IDs, so only their number
		// part is shown. Any other ID is looked up as a timed event, and its start date is shown
		// only on activation buttons.
		if (thingID.Contains("_"))
		{
			label.text = LevelController.numberComponentOfID(thingID).ToString();
		}
		else
		{
			TimedEventMeta timedEventMeta = SingletonMono<EventsController>.instance.timedEventMetaWithId(myEventID);
			if (timedEventMeta != null)
			{
				label.text = ((!isActivateQuest) ? string.Empty : string.Format("[{0}]\n start event ", timedEventMeta.startDateUTC)) + thingID;
			}
			else
			{
				label.text = ((!isActivateQuest) ? string.Empty : "start event ") + thingID;
			}
		}
	}

	public void buttonWasPressed()
	{
		if (isActivateQuest)
		{
			SendMessageUpwards("activateQuestButtonWasPressed", myEventID);
		}
		else if (isLevel)
		{
			SendMessageUpwards("levelButtonWasPressed", myEventID);
		}
		else
		{
			SendMessageUpwards("eventButtonWasPressed", myEventID);
		}
	}
}

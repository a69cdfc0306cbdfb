/*
 * Autotest task for the level map. With the -onlyDailyChallenge run-time flag, it presses
 * DailyChallengeButton, or, when that button is not showing, resets the daily state and clears
 * back to the main menu. Otherwise pickButton presses a level button with probability
 * levelButtonChance, or else a name drawn from the loot table. Level picks favour the highest
 * unlocked level with probability chanceLevelButtonWillBeHighest. Map buttons are pressed through
 * pressDownAndAction, which converts the button's map-camera position to UI space and times the
 * finger down, the action and the release.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public sealed class AutotestMapPanel : AutotestTask
{
	private LootDropTable						lootTable;
	public List<LootEntry>						lootTableEntries = new List<LootEntry>();
	/// <summary>
	/// At 0.3, about 30% of picks go to a level button.
	/// </summary>
	public float								levelButtonChance = 0.3f;
	/// <summary>
	/// Applies within level picks, so 0.6 of 0.3 gives about 18% of all picks aimed at the highest
	/// level.
	/// </summary>
	public float								chanceLevelButtonWillBeHighest = 0.6f;

	public override void queueTasks()
	{
		if(BuildTimeConfig.runTimeArgForFlag("-onlyDailyChallenge", "NO").parseBool(false) == true)
		{
			AutotestController.instance.queueTask(delegate()
			{
				if(AutotestController.instance.buttonIsShowing("DailyChallengeButton", false) == true)
				{
					pressButtonWithName("DailyChallengeButton");
				}
				else 
				{
					FreeStuffButton.resetDaily();		
					MenuController.clearToMain();	
				}
			});	
			AutotestController.instance.queueWait();
			return;
		}
	
		AutotestController.instance.queueWait();
		AutotestController.instance.queueTask(pickButton);
		AutotestController.instance.queueWait();
	}

	public override void fillActionList()
	{
		actions.Add(new AutotestAction("Random Button", pickButton));
		
		
		// Names are fixed when the list is filled: level 12 becomes "LevelButton-[12]".
		int highestLevelUnlocked = LevelController.instance.highestLevelUnlocked();
		string nextButton = getButtonName(highestLevelUnlocked);
		actions.Add(new AutotestAction("Next Level", delegate() 
			{ 
				pressALevel(nextButton); 
			}));	
		
		int lastLevelNotStarred = LevelController.instance.levelNumberForFirstLevelWithoutThreeStars();
		string threeStarButton = getButtonName(lastLevelNotStarred);
		actions.Add(new AutotestAction("Next Level to 3star", delegate() 
			{ 
				pressALevel(threeStarButton); 
			}));	

		Button[] buttons = FindObjectsOfType(typeof(Button)) as Button[];
		for (int i = 0; i < buttons.Length; i++) 
		{
			// Matching is on the lowercased name, so the prefixes must stay lowercase; each match
			// gets its own captured button.
			if (buttons[i].name.ToLower().StartsWithFast("levelbutton-")) 
			{
				Button levelButton = buttons[i];
				actions.Add(new AutotestAction(levelButton.name,  delegate() 
					{ 
						pressALevel(levelButton); 
					} )); 
			}

			if (buttons[i].name.ToLower().StartsWithFast("mapchestbutton-")) 
			{
				Button levelButton = buttons[i];
				actions.Add(new AutotestAction(levelButton.name,  delegate() 
					{ 
						pressALevel(levelButton); 
					} )); 
			}

			if (buttons[i].name.ToLower().StartsWithFast("mapnarrativebutton-")) 
			{
				Button levelButton = buttons[i];
				actions.Add(new AutotestAction(levelButton.name,  delegate() 
					{ 
						pressALevel(levelButton); 
					} )); 
			}
		}

		if(lootTable == null)
		{
			fillTable();
		}

		List<string> allEntries = lootTable.allEntries();
		for(int i = 0; i < allEntries.Count; i++)
		{
			string theName = allEntries[i];
			actions.Add(new AutotestAction("[" + theName + "]", delegate()
				{
					pressButtonWithName(theName);
				}));
		}
	}

	public void pickButton()
	{
		if(UnityEngine.Random.value < levelButtonChance)
		{
			pickLevelButton();
			return;
		}

		if(lootTable == null)
		{
			fillTable();
		}

		string name = lootTable.dropLoot();
		pressButtonWithName(name);
	}

	void fillTable()
	{
		lootTable = new LootDropTable();	
		for(int i = 0; i < lootTableEntries.Count; i++)
		{
			lootTable.addEntry(lootTableEntries[i]);		
		}	
	}

	public void pressALevel(string levelName)
	{
		// Logs the action even when no button matches. The comparison ignores case, and every
		// matching button is pressed.
		AutotestController.logAction("[" + levelName +"]");

		LevelButton[] levelButtons = GameObject.FindObjectsOfType<LevelButton>();
		if (levelButtons.Length == 0)
			return;

		for (var i=0; i<levelButtons.Length; i++)
		{
			if (levelButtons[i].name.ToLower() == levelName.ToLower())
			{
				Vector3 buttonPosition = MenuController.instance.uiPositionForWorldPosition(levelButtons[i].transform.position, MapController.instance.mapCamera);
				// The level button's own levelButtonWasPressed is run as the action.
				pressDownAndAction(buttonPosition, levelButtons[i].theButton, levelButtons[i].levelButtonWasPressed);
			}
		}
	}

		public void pressALevel(Button theButton)
	{
		Vector3 worldPosition = MenuController.instance.uiPositionForWorldPosition(theButton.transform.position, MapController.instance.mapCamera);
		System.Action theAction = delegate()
		{
			AutotestController.instance.clickButton(theButton);
		};
		pressDownAndAction(worldPosition, theButton, theAction);
	}

	public void pickLevelButton()
	{
		int highestLevelUnlocked = LevelController.instance.highestLevelUnlocked();

		if(UnityEngine.Random.value < chanceLevelButtonWillBeHighest)
		{
			GameObject obj = MapController.instance.buttonForHighestUnlockedLevel();
			// A NarrativeMapButton at the highest level is pressed through its icon's Button;
			// otherwise the highest level is pressed by name.
			if(obj != null)
			{
				NarrativeMapButton button = obj.GetComponent<NarrativeMapButton>();
				if(button != null)
				{
					pressButton(button.buttonIcon.GetComponent<Button>());
					return;
				}
			}

			string nextButton = getButtonName(highestLevelUnlocked);
			pressALevel(nextButton);
			return;
		}

		// The integer Range excludes its upper bound: with 5 unlocked, levels 1 to 5 are chosen.
		int randomLevelID = UnityEngine.Random.Range(1, (highestLevelUnlocked + 1));
		string buttonName = getButtonName(randomLevelID);
		pressALevel(buttonName);
	}

	/// <summary>
	/// Moves the finger over 0.14 s. After 0.15 s the finger and button go down, the action runs
	/// 0.1 s later and the finger lifts 0.2 s later, all scheduled on AutotestController.
	/// </summary>
	private void pressDownAndAction(Vector3 pos, Button theButton, Action theThing)
	{
		AutotestController.instance.moveFingerToPosition(pos, 0.14f);
		
		AnimationHelper.playAfterDelay(AutotestController.instance, 0.15f, delegate() 
		{
			AutotestController.instance.downFinger();
			AutotestController.instance.downButton(theButton);
			
			AnimationHelper.playAfterDelay(AutotestController.instance, 0.1f, delegate() 
			{ 
				theThing(); 
			});
			
			AnimationHelper.playAfterDelay(AutotestController.instance, 0.2f, delegate() 
			{
				AutotestController.instance.upFinger();
			});
		});
	}

	private string getButtonName(int levelNumber)
	{
		return "LevelButton-[" + levelNumber + "]";
	}
}

/*
 * Progress screen with achievements, collectables and leaderboards tabs. showTab turns on only the
 * matching tab object and fills it. The context string from setPanelContext picks the first tab,
 * and a null or unknown string hides all three. Achievement frames and world selfies are cloned
 * from hidden templates, kept in lists and reused on later visits, with new clones added as
 * needed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class ProgressPanel : MonoBehaviour
{
	public ScrollRect achievementScrollRect;
	public ScrollRect collectablesScrollRect;
	public AchievementFrame achievementFrameTemplate;
	public ProgressPanelSelfie selfieTemplate;
	public GameObject achievementsTab;
	public GameObject collectablesTab;
	public GameObject leaderboardsTab;
	public DailySeededLeaderboardDisplay dailyLeaderboard;

	private readonly List<AchievementFrame> frames = new List<AchievementFrame>();
	private readonly List<ProgressPanelSelfie> selfies = new List<ProgressPanelSelfie>();

	public void setPanelContext(object context)
	{
		showTab(context as string);
	}

	public void achievementsButtonWasPressed()
	{
		showTab("achievements");
	}

	public void collectablesButtonWasPressed()
	{
		showTab("collectables");
	}

	public void leaderboardsButtonWasPressed()
	{
		showTab("leaderboards");
	}

	public void mapButtonWasPressed()
	{
		MenuController.clearToMain();
	}

	private void showTab(string tab)
	{
		achievementsTab.SetActive(tab == "achievements");
		collectablesTab.SetActive(tab == "collectables");
		leaderboardsTab.SetActive(tab == "leaderboards");
		if (tab == "achievements")
		{
			showAchievements();
		}
		else if (tab == "collectables")
		{
			showCollectables();
		}
		else if (tab == "leaderboards")
		{
			dailyLeaderboard.updateDailyLeaderboardDisplay(null);
		}
	}

	private void showAchievements()
	{
		// The template is hidden so it never shows up as an entry itself.
		achievementFrameTemplate.gameObject.SetActive(false);
		int index = 0;
		foreach (AchievementHandler handler in SingletonMono<AchievementController>.instance.orderedAchievements())
		{
			// Only the start of a chain gets a frame. That frame shows the first achievement in
			// the chain that is not completed and collected, or the last one if all are.
			if (!handler.isStartOfChain())
			{
				continue;
			}
			AchievementHandler current = handler;
			while (current.isCompleteAndCollected() && current.nextAchievementInChain() != null)
			{
				current = current.nextAchievementInChain();
			}
			// Frames are reused by position; a new clone is made only when the list has run out.
			if (index == frames.Count)
			{
				frames.Add(Instantiate(achievementFrameTemplate, achievementScrollRect.content, false));
			}
			frames[index].gameObject.SetActive(true);
			frames[index].setAchievement(current);
			index++;
		}
	}

	private void showCollectables()
	{
		selfieTemplate.gameObject.SetActive(false);
		List<string> worldIDs = SingletonMono<LevelController>.instance.allWorldIDs();
		for (int i = 0; i < worldIDs.Count; i++)
		{
			if (i == selfies.Count)
			{
				selfies.Add(Instantiate(selfieTemplate, collectablesScrollRect.content, false));
			}
			selfies[i].gameObject.SetActive(true);
			selfies[i].theWorld = SingletonMono<LevelController>.instance.worldWithID(worldIDs[i]);
			selfies[i].name = worldIDs[i];
			selfies[i].updateDisplay();
		}
	}

	public void scrollAchievementToCenter(string achievementID)
	{
		// This local list hides the field. It is built from the active children of the content in
		// sibling order, so the index matches the visible order.
		List<AchievementFrame> frames = new List<AchievementFrame>();
		Transform content = achievementScrollRect.content;
		for (int i = 0; i < content.childCount; i++)
		{
			Transform child = content.GetChild(i);
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			AchievementFrame frame = child.GetComponent<AchievementFrame>();
			if (frame != null)
			{
				frames.Add(frame);
			}
		}

		int index = frames.FindIndex(frame => frame.isAchievement(achievementID));
		if (index < 0)
		{
			MDebug.LogOrange("[ProgressPanel] no achievement frame for " + achievementID);
			return;
		}

		// Vertical normalized position 1 is the top. With 5 frames, index 2 gives 1 - 2/4 = 0.5; a
		// single frame stays at 1.
		achievementScrollRect.verticalNormalizedPosition = frames.Count > 1 ? 1f - (float)index / (frames.Count - 1) : 1f;
	}
}

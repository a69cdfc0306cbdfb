using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class ProgressPanel : MonoBehaviour
{
	public ScrollRect achievementScrollRect;
	public ScrollRect collectablesScrollRect;

	public void scrollAchievementToCenter(string achievementID)
	{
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

		achievementScrollRect.verticalNormalizedPosition = frames.Count > 1 ? 1f - (float)index / (frames.Count - 1) : 1f;
	}
}

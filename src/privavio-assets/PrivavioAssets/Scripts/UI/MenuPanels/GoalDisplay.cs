/*
 * Singleton label that swaps its localization key and fills its first placeholder with a count.
 */
using UnityEngine;

public class GoalDisplay : SingletonMono<GoalDisplay> {
	public LocalizedUIDynamicText label;
	
	public void updateGoalDisplay(string goalKey, int count) {
		label.key = goalKey;
		label.updateReplacements(count.ToString(), string.Empty, string.Empty);
	}
}

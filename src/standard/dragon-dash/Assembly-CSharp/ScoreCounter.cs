/*
 * Keeps the score and level labels of the play screen current. Start subscribes once to
 * "ScoreCountDidChange" notifications, and OnDestroy removes that subscription only if it was
 * added. Setting the level by number or by ID also resets the shown score to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class ScoreCounter : MonoBehaviour
{
	public Text scoreLabel;

	public Text levelLabel;

	/// <summary>
	/// Guards against subscribing twice and against removing a subscription that was never added.
	/// </summary>
	private bool isObserving;

	private void Start()
	{
		if (!isObserving)
		{
			isObserving = true;
			NotificationServer.instance.addObserver(gameObject, "ScoreCountDidChange", scoreCountDidChange);
		}
	}

	private void OnDestroy()
	{
		if (isObserving)
		{
			NotificationServer.instance.removeObserver(gameObject, "ScoreCountDidChange");
		}
	}

	private void scoreCountDidChange(object note)
	{
		// Payloads that are not an int are ignored, so the label keeps its last value.
		if (note is int)
		{
			setScore((int)note);
		}
	}

	private void setScore(int score)
	{
		if (scoreLabel != null)
		{
			// "N0" uses the current culture's group separators and no decimals; for example, 12345
			// shows as "12,345" under an English culture.
			scoreLabel.text = score.ToString("N0");
		}
	}

	public void setLevelNumber(int levelNumber, string revision, string mapID)
	{
		if (levelLabel != null)
		{
			// The localized format's "<1>" placeholder is replaced by the number, so a format "Lv
			// <1>" with level 7 gives "Lv 7".
			levelLabel.text = LocalizationController.stringForKey("menu_level_short").Replace("<1>", levelNumber.ToString());
		}
		setScore(0);
	}

	public void setLevelID(string levelID)
	{
		if (levelLabel != null)
		{
			// An empty ID, or one with no localization key, clears the label instead of showing
			// the raw ID.
			levelLabel.text = !string.IsNullOrEmpty(levelID) && LocalizationController.keyExists(levelID) ? LocalizationController.stringForKey(levelID) : string.Empty;
		}
		setScore(0);
	}
}

/*
 * Decides when to prompt for an app review and remembers the outcome across sessions through a
 * GameStateList saved under "ratem". bootstrap reads flags, last rated version, last prompt date
 * and last prompted level in the same order saveState writes them, so the two must change
 * together. Both declining and agreeing record the current version, which stops prompts until the
 * first three characters of the bundle version change.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public sealed class RateMeController : SingletonMono<RateMeController> 
{
    private const int BaseLevelIncrement = 5;
    public string urlConfigKey = "app review url";

	private GameStateList stateList;
	private GameStateFlags stateFlags;

	private bool userDeclinedPermission;
	private bool userNeedsRateReward;
	private string lastRatedVersion = string.Empty;
	/// <summary>
	/// DateTime.MinValue when the user was never prompted, so the 36-hour wait passes on the first
	/// check.
	/// </summary>
	private DateTime lastPromptedDate;
    private int lastPromptedLevel;

    public static void showRateMeSite()
	{
        // Reads the URL from EnvironmentController under the singleton's configured key.
        string url = EnvironmentController.stringForKey(SingletonMono<RateMeController>.instance.urlConfigKey);
		Application.OpenURL(url);
	}

	public void bootstrap()
	{
		stateList = new GameStateList("ratem");
		// Flag 0 is the declined state and flag 1 the pending reward, packed into one int.
		stateFlags = new GameStateFlags(stateList.nextInt(0));

		userDeclinedPermission = stateFlags[0];
		userNeedsRateReward = stateFlags[1];
		lastRatedVersion = stateList.nextString("none");
		lastPromptedDate = stateList.nextDate(DateTime.MinValue);
        lastPromptedLevel = stateList.nextInt(0);
	}

	private void saveState()
	{
		stateList.reset();

		stateFlags[0] = userDeclinedPermission;
		stateFlags[1] = userNeedsRateReward;

		stateList.pushState(stateFlags.intValue());
		stateList.pushState(lastRatedVersion);
		stateList.pushState(lastPromptedDate);
        stateList.pushState(lastPromptedLevel);
		stateList.save();
	}

	private string choppedVersion(string raw)
	{
		if (raw.Length < 3)
		{
			return raw;
		}
		// Only the first three characters count, so "1.2.3" and "1.2.7" both compare as "1.2".
		return raw.Substring(0, 3);
	}

	private bool userHasRatedCurrentVersion()
	{
		string currentVersionNumber = choppedVersion(EnvironmentController.stringForKey("bundleversion"));
		string ratedVersion = choppedVersion(lastRatedVersion);
		if (currentVersionNumber == ratedVersion)
		{
			return true;
		}
		return false;
	}

    public bool canShowRatePanelAfterLevelWin(int levelCompleted)
    {
        if ( userHasRatedCurrentVersion() )
        {
            return false;
        }

        // Requires starForLevel to return true for this level on the current map with the argument
        // 3.
        bool didGetStar = SingletonMono<LevelController>.instance.starForLevel(
            levelCompleted, SingletonMono<MapController>.instance.mapID(), 3);

        if (!didGetStar)
        {
            return false;
        }

        TimeSpan timeSinceLastPrompt = DateTime.Now - lastPromptedDate;

        // At least 36 hours must pass between prompts.
        if ( timeSinceLastPrompt.TotalHours < 36 )
        {
            return false;
        }

        int minLevelToPromptEver = getNextLevelToPromptInSequence();

        return levelCompleted >= minLevelToPromptEver;
    }

    public void showRateMe(int levelCompleted)
    {
        // The prompt is recorded and saved before the panel opens.
        userWasPrompted(levelCompleted);
        MenuController.showUI("RateOurGamePanel");
    }

    private void userWasPrompted(int levelCompleted)
    {
        lastPromptedDate = DateTime.Now;
        lastPromptedLevel = levelCompleted;
        saveState();
    }

	public void userDeclined()
	{
        // Stores the current version just as agreeing does, so no further prompts come for that
        // version.
        lastRatedVersion = EnvironmentController.stringForKey("bundleversion");
        saveState();
	}

	public void userAgreedToRate()
	{
		userNeedsRateReward = true;
        lastRatedVersion = EnvironmentController.stringForKey("bundleversion");
		saveState();
	}

	public bool shouldRewardUser()
	{
		return userNeedsRateReward;
	}

	public void rewardUser()
	{
		List<string> rewards = new List<string>();

        // Reward entry with key "infinitelives" and amount 3, passed to ChestOpenPanel.
        rewards.Add("infinitelives:" + 3);

		ChestOpenPanel.showChestOpen(rewards, "rateMeReward", BoxType.standard, null);

		// Cleared and saved after the chest is shown so the reward is granted once.
		userNeedsRateReward = false;
		saveState();
	}

    /// <summary>
    /// Thresholds grow from the configured first level in steps of 5, 6, 7 and so on until they
    /// pass lastPromptedLevel. With a first level of 10 and the last prompt at level 15, the steps
    /// go 10, 15, 21, so the next prompt needs level 21.
    /// </summary>
    private int getNextLevelToPromptInSequence()
    {

        int firstLevelToPrompt = EnvironmentController.intForKey("first level to show rate me");

        int nextLevelIncrement = BaseLevelIncrement;

        while (firstLevelToPrompt <= lastPromptedLevel)
        {
            firstLevelToPrompt += nextLevelIncrement;

            nextLevelIncrement++;
        }

        return firstLevelToPrompt;
    }

}

/*
 * Shows the daily seeded leaderboard card in one of three states: loading, progress or prize. A
 * refresh hides the card unless the player is logged in and both the event and the leaderboard are
 * enabled. Otherwise it resets the tier and pooled rows, shows loading, then fetches either the
 * prize tier of a previous event or the top scores. Each asynchronous result updates the tier
 * text, the badge and EventsController's stored tier, then runs the caller's layout refresh on the
 * next frame. Claiming a prize triggers a full refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class DailySeededLeaderboardDisplay : MonoBehaviour
{
    [Header("Displays")]
    public GameObject dailyLeaderboardLoadingDisplay;
    public GameObject dailyLeaderboardProgressDisplay;
    public GameObject dailyLeaderboardPrizeDisplay;

    [Header("Progress")]
    public Text dailyLeaderboardTierText;
    public DailySeededBadgeDisplay tierBadge;
    public GameSparksScoreDisplay firstDailyLeaderboardDisplay;
    public Text dailyLeaderboardFinishesTimePrefix;
    public Text dailyLeaderboardFinishesInTimerText;
    
    TypedObjectPool<GameSparksScoreDisplay> dailyLeaderboardDisplayPool;
    private bool hasDisplayedProgressBefore;
    /// <summary>
    /// Tier of the claimable prize. It stays -1 until the prize fetch returns, and only values
    /// above zero let the prize button award anything.
    /// </summary>
    private int storedPrizeTier;
    /// <summary>
    /// The layout refresh from the last update call, reused when a prize claim refreshes the card.
    /// </summary>
    private Action refreshAction;

    public void updateDailyLeaderboardDisplay(Action refreshLeaderboardsLayout)
    {
        bool shouldShow = GameSparksController.IsLoggedIn()
                          && EventsController.canShowDailySeeded()
                          && EnvironmentController.boolForKey("enable daily seeded leaderboard");
        
        gameObject.SetActive(shouldShow);
        
        if (!shouldShow)
        {
            return;
        }
        
        // Stops the countdown coroutine from an earlier progress display before the card is
        // rebuilt.
        StopAllCoroutines();
        storedPrizeTier = -1;

        SingletonMono<EventsController>.instance.setDailySeededTier(0);
        refreshAction = refreshLeaderboardsLayout;

        dailyLeaderboardLoadingDisplay.SetActive(true);
        dailyLeaderboardProgressDisplay.SetActive(false);
        dailyLeaderboardPrizeDisplay.SetActive(false);

        if (dailyLeaderboardDisplayPool == null)
        {
            dailyLeaderboardDisplayPool = new TypedObjectPool<GameSparksScoreDisplay>(firstDailyLeaderboardDisplay, 10);
        }
        // Reset on every refresh before new rows are taken with nextItem.
        dailyLeaderboardDisplayPool.reset();

        dailyLeaderboardTierText.text = LocalizationController.stringForKey("leaderboard_daily_tier_0");
        tierBadge.setBadgeDisplay(0);
        SingletonMono<EventsController>.instance.setDailySeededTier(0);

        if (SingletonMono<EventsController>.instance.isPreviousSeededEventPrizeAvailable())
        {
            showPrizeDisplay();
        }
        else
        {
            // Slight delay when showing the progress, so animations are less jarring
            float delay = hasDisplayedProgressBefore ? .125f : .5f;
            AnimationHelper.playAfterDelay(this, delay, () =>
            {
                showProgressDisplay();
                hasDisplayedProgressBefore = true;
            });
        }
    }

    void showPrizeDisplay()
    {
        GameSparksController.TryGetHighestDailyTier(
            "seeded",
            SingletonMono<EventsController>.instance.dayIntForDailyLeaderboardCompleted,
            tier =>
        {
            // The request is asynchronous, so a card hidden in the meantime is left untouched.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            
            dailyLeaderboardPrizeDisplay.SetActive(true);
            dailyLeaderboardProgressDisplay.SetActive(false);
            dailyLeaderboardLoadingDisplay.SetActive(false);
            dailyLeaderboardTierText.text = LocalizationController.stringForKey($"leaderboard_daily_tier_{tier}");
            
            tierBadge.setBadgeDisplay(tier);
            storedPrizeTier = tier;
            SingletonMono<EventsController>.instance.setDailySeededTier(tier);
            
            if (refreshAction != null)
            {
                AnimationHelper.playOnNextFrame(this, () =>
                {
                    refreshAction();
                });
            }
        });
    }

    void showProgressDisplay()
    {
        GameSparksController.TryGetTieredDailyHighScores("seeded",
                                                         5,
                                                         true,
                                                         scores =>
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            
            dailyLeaderboardProgressDisplay.SetActive(true);
            dailyLeaderboardPrizeDisplay.SetActive(false);
            dailyLeaderboardLoadingDisplay.SetActive(false);

            // Score rows go directly after the template row, one sibling index each.
            int siblingIndex = firstDailyLeaderboardDisplay.transform.GetSiblingIndex() + 1;
            int displayedScoreCount = 0;
            for (int i = 0; i < scores.Count; i++)
            {
                // && binds before ||, so an entry shows if it has a positive rank and score, and
                // the player's own entry always shows.
                if (scores[i].Rank > 0 && scores[i].Score > 0 || scores[i].IsMe)
                {
                    var display = dailyLeaderboardDisplayPool.nextItem();
                    display.ShowDisplay(scores[i]);
                    display.transform.SetSiblingIndex(siblingIndex);
                    ++siblingIndex;
                    
                    ++displayedScoreCount;

                    // Only the player's own row with a tier of zero or more updates the tier
                    // label, badge and stored tier, and switches the timer prefix.
                    if (scores[i].IsMe && scores[i].Tier >= 0)
                    {
                        dailyLeaderboardTierText.text = LocalizationController.stringForKey($"leaderboard_daily_tier_{scores[i].Tier}");
                        tierBadge.setBadgeDisplay(scores[i].Tier);
                        SingletonMono<EventsController>.instance.setDailySeededTier(scores[i].Tier);
                        dailyLeaderboardFinishesTimePrefix.text = LocalizationController.stringForKey("events_prize_available_in");
                    }
                }
            }

            // Pads with empty rows up to five. With three qualifying scores it adds two; with five
            // or more it adds none.
            for (; displayedScoreCount < 5; displayedScoreCount++)
            {
                var display = dailyLeaderboardDisplayPool.nextItem();
                display.ShowEmptyDisplay();
                display.transform.SetSiblingIndex(siblingIndex);
                ++siblingIndex;
            }

            // The countdown text refreshes once a second until StopAllCoroutines runs or the
            // object is deactivated.
            StartCoroutine(updateDisplay());
            
            if (refreshAction != null)
            {
                AnimationHelper.playOnNextFrame(this, () =>
                {
                    refreshAction();
                });
            }
        });
    }

    IEnumerator updateDisplay()
    {
        WaitForSeconds wait = new WaitForSeconds(1f);
        while (true)
        {
            dailyLeaderboardFinishesInTimerText.text = TimeController.instance.timeTillEndOfDayString();
            yield return wait;
        }
    }

    public void playDailyEventButtonWasPressed()
    {
        SingletonMono<EventsController>.instance.showDailySeededEvent();
    }

    public void prizeButtonWasPressed()
    {
        // A tier of zero or the -1 placeholder does nothing.
        if (storedPrizeTier > 0)
        {
            SingletonMono<EventsController>.instance.awardDailySeededEventPrize(storedPrizeTier,
                                                                                () =>
            {
                // Re-fetches with the same layout refresh, so the card is rebuilt after the claim.
                updateDailyLeaderboardDisplay(refreshAction);
            });
        }
    }
}

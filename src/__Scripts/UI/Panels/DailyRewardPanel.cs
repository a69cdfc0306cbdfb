/*
 * Runs the daily free gift panel, where the player opens one of three shuffled crates to get a
 * reward. Move-in resets the view, draws the rewards and starts a timed shuffle that locks the
 * buttons until it ends. Tapping a crate reveals the next drawn reward in that crate's slot and
 * plays a particle effect on it. After the first reward, ad-capable platforms get a banner
 * offering a rewarded video for a second crate. The context's completion callback runs when the
 * panel moves out.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public sealed class DailyRewardPanel : MonoBehaviour
{
    System.Action completion;

    public List<Button> openButtons;
    public GameObject dailyLabel;
    public GameObject freeLabel;
    public GameObject adBanner;
    public Transform crateParent;
    public SimpleAnimator crateAnimator;
    public DailyReward justBomb;

    /// <summary>
    /// False until the first reward completes; rewardDidComplete uses it to choose between offering
    /// the ad crate and closing.
    /// </summary>
    bool crateIsOpen;

    public bool forceShow;

    public List<Transform> allCrates = new List<Transform>();
    public List<DailyReward> allRewards = new List<DailyReward>();
    /// <summary>
    /// Each opened crate takes the front entry, so the reward depends on tap order, not on which
    /// crate was tapped.
    /// </summary>
    private List<DailyReward> todaysRewards = new List<DailyReward>();
    /// <summary>
    /// The three visible crates, indexed the same way as openButtons in buttonDidTap.
    /// </summary>
    private List<Transform> picks = new List<Transform>();
    public RawImage openRuneParticleRender;
    public string openRuneParticleKey;
    private string openRuneParticleID;
    public Button shuffleButton;
    bool shuffling;

    public static bool freeGiftEnabled()
    {
        if (PlaytimeOverseer.isReleaseBuild())
        {
            return EnvironmentController.boolForKey("enable free gift in release");
        }
        else
        {
            return EnvironmentController.boolForKey("enable free gift in dev");
        }
    }

    public static bool canShowFreeGift()
    {
        if (DailyRewardPanel.freeGiftEnabled() && TimeController.shouldRewardFreeGift())
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// The context must be a dictionary with an "action" entry, since the indexer throws on a
    /// missing key. The presence of "freeGift" alone switches the heading from the daily label to
    /// the free label.
    /// </summary>
    public void setPanelContext(object context)
    {
        Dictionary<string, object> newContext = context as Dictionary<string, object>;

        completion = newContext["action"] as System.Action;

        MDebug.LogBlack($"FREE GIFT? " + newContext.ContainsKey("freeGift"));
        if(newContext.ContainsKey("freeGift"))
        {
            dailyLabel.SetActive(false);
            freeLabel.SetActive(true);
            return;
        }
        
        dailyLabel.SetActive(true);
        freeLabel.SetActive(false);
    }


    public void panelWillMoveIn()
    {
        for(int i =0;i<openButtons.Count;i++)
        {
            openButtons[i].gameObject.SetActive(true);
        }

        crateIsOpen = false;
        clearRewards();
        adBanner.SetActive(false);
        // Starts the crate shuffle; the shuffle button stays hidden here until the shuffle's final
        // callback shows it.
        shuffleWasPressed();
        shuffleButton.gameObject.SetActive(false);

        PiffleAnalyticsController.instance.logEventAdOffered(true,"adPlacement_rewardedVideo_secondDaily");

        if(openRuneParticleID != "" && openRuneParticleID !=null)
        {
            SingletonMono<ParticleController>.instance.stopLoopingParticles(openRuneParticleID);
        }
        openRuneParticleID = null;
        openRuneParticleRender.gameObject.SetActive(false);

        todaysRewards.Clear();
        // Three draws from a bag holding every configured reward; buttonDidTap consumes them from
        // the front.
        var bag = new ShuffleBag<DailyReward>();
        bag.AddRange(allRewards);
        todaysRewards.Add(bag.Next());
        todaysRewards.Add(bag.Next());
        todaysRewards.Add(bag.Next());

        CloseButton.show(false);
    }

    static bool justGiveOutBombs()
    {
        return false;
    }

    public void panelDidMoveIn()
    {
        if(justGiveOutBombs())
        {
            crateIsOpen = true;
            giveReward(justBomb);
            return;
        }
    }

    public void panelWillReShow()
    {
        AnimationHelper.playOnNextFrame(this, () => 
        {
            CloseButton.show(true);
        });
    }

    public void panelWillMoveOut()
    {
        if(justGiveOutBombs())
        {
            return;
        }

        completion?.Invoke();
    }

    void clearRewards()
    {
        for(int i =0;i<allRewards.Count;i++)
        {
            allRewards[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Needs at least three crates. On first use the list is filled from crateParent's children.
    /// Each pass takes three random crates out, activates them, moves them to the end of the
    /// sibling order and hides the rest. It then appends the picks so the list again holds every
    /// crate.
    /// </summary>
    void shuffleCrates()
    {
        if(allCrates.Count == 0)
        {
            for(int i =0;i<crateParent.childCount;i++)
            {
                var c = crateParent.GetChild(i);
                allCrates.Add(c);
            }
        }

        picks.Clear();
        for(int i=0;i<3;i++)
        {
            int index = Random.Range(0, allCrates.Count);
            var c = allCrates[index];
            allCrates.RemoveAt(index);
            picks.Add(c);

            c.gameObject.SetActive(true);
            c.SetAsLastSibling();
        }

        for(int i =0;i<allCrates.Count;i++)
        {
            allCrates[i].gameObject.SetActive(false);
        }

        allCrates.AddRange(picks);
    }

    public void shuffleWasPressed()
    {
        // Runs before the guard, so a press during a shuffle still resets the crate animation.
        crateAnimator.stopAndMoveToFront();

        if(shuffling)
        {
            return;
        }

        shuffling = true;
        enableButtons(false);

        shuffleCrates();

        float t = 0.1f;
        float tIncrease = 0.1f;
        // One immediate shuffle plus twenty more at 0.1 s steps, the last at 2.0 s. The loop
        // leaves t at 2.1 s, which is when the buttons unlock.
        for(int i=0;i<20;i++)
        {
            AnimationHelper.playAfterDelay(this,t,shuffleCrates);
            t+=tIncrease;
        }

        AnimationHelper.playAfterDelay(this, t , () =>
        {
            shuffling = false;
            enableButtons(true);
            shuffleButton.gameObject.SetActive(true);
            crateAnimator.goForward();
        });
    }

    void enableButtons(bool enabled)
    {
        shuffleButton.interactable = enabled;

        for(int i =0;i<openButtons.Count;i++)
        {
            openButtons[i].interactable = enabled;
        }
    }

    public void buttonDidTap(int index)
    {
        MDebug.LogBlue("OPEN " + index);

        openButtons[index].interactable = false;
        for(int i =0;i<openButtons.Count;i++)
        {
            openButtons[i].gameObject.SetActive(false);
        }

        // The tapped crate is hidden and the reward takes its sibling index, so the reward appears
        // in that crate's slot.
        picks[index].gameObject.SetActive(false);

        var thisReward = todaysRewards[0];
        todaysRewards.RemoveAt(0);
        thisReward.gameObject.SetActive(true);
        thisReward.transform.SetSiblingIndex(picks[index].GetSiblingIndex());
        CloseButton.show(false);

        giveReward(thisReward);
    }

    /// <summary>
    /// Puts the particle renderer under the reward as its first sibling, so it draws behind the
    /// reward's other children. It replaces any running loop and shows the renderer only if a
    /// handle came back.
    /// </summary>
    void giveReward(DailyReward thisReward)
    {
        openRuneParticleRender.transform.parent = thisReward.transform;
        openRuneParticleRender.transform.localPosition = Vector3.zero;
        openRuneParticleRender.transform.SetAsFirstSibling();

        if(openRuneParticleID != "" && openRuneParticleID !=null)
        {
            SingletonMono<ParticleController>.instance.stopLoopingParticles(openRuneParticleID);
        }

        openRuneParticleID = ParticleController.playEventInUI(openRuneParticleKey,openRuneParticleRender);

        if(openRuneParticleID != "" && openRuneParticleID != null)
        {
            openRuneParticleRender.gameObject.SetActive(true);
        }

        thisReward.reward(rewardDidComplete);

        // Recorded as soon as the reward starts, without waiting for its completion callback.
        TimeController.didRewardFreeGift();
    }

    void rewardDidComplete()
    {
        crateAnimator.stopAndMoveToFront();

        // The first completion on an ad-capable platform offers the second crate. A later
        // completion, or any completion where ads are unsupported, closes the panel.
        if(crateIsOpen || !AdNetworkController.isSupportedPlatform)
        {
            MenuController.popUI();

            PiffleAnalyticsController.instance.logEventPostAdAction(true, "adPlacement_rewardedVideo_secondDaily");
        }
        else
        {
            CloseButton.show(true);

            crateIsOpen = true;
            adBanner.SetActive(true);
            shuffleButton.gameObject.SetActive(false);
        }
    }

    public void secondCrateOfferWasPressed()
    {
        adBanner.SetActive(false);
        CloseButton.show(false);

        AdNetworkController.showVideoAdWithWait("adPlacement_rewardedVideo_secondDaily", adFailed, AdWasCompleted);
    }

    void AdWasCompleted(int amount)
    {
        CloseButton.show(true);
        adBanner.SetActive(false);

        // Showing the open buttons again lets the player tap another crate, which gets the next
        // drawn reward.
        for(int i =0;i<openButtons.Count;i++)
        {
            openButtons[i].gameObject.SetActive(true);
        }

        crateAnimator.goForward();
    }

    void adFailed()
    {
        CloseButton.show(true);
        adBanner.SetActive(true);
    }
}

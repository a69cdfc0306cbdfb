/*
 * Runs the daily free gift screen, where the player picks one of nine crates from a pooled grid.
 * Static checks decide whether the gift or its ad-funded second gift may be offered, based on
 * online time, a per-build environment flag, an unlock and the reward timers. panelWillMoveIn
 * deals fresh closed crates and shuffles their animators, and panelDidMoveIn pulses them in turn.
 * crateButtonDidPress locks the grid, draws and awards one item, reveals it on the tapped crate
 * and a highlight copy, then fills the other crates with further draws. claimButtonWasPressed then
 * either offers a rewarded video, whose reward re-deals the crates for a second pick, or closes
 * the panel.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class FreeGiftPanel : MonoBehaviour
{
    /// <summary>
    /// Seconds between successive crate pulses: with nine crates the last starts 2.8 s after the
    /// first.
    /// </summary>
    private const float pulseDelay = 0.35f;

    public FreeGiftCrateButton templateButton;

    public SimpleAnimator claimAnimator;
    public GameObject claimOverlay;
    public Transform claimCrateParent;

    [Header("Buttons")]
    public GameObject secondGiftAdButton;

    public GameObject claimCurrentGiftButton;

    [Header("Banners")]
    public GameObject mainBannerParent;
    public GameObject claimBanner;

    private TypedObjectPool<FreeGiftCrateButton> crateButtonPool;
    /// <summary>
    /// Copy of the crate shown inside claimCrateParent; it is created on the first pick and reused
    /// afterwards.
    /// </summary>
    private FreeGiftCrateButton claimHighlightCrate;
    /// <summary>
    /// Set on each deal and cleared on the first pick, so only one crate can be claimed per deal.
    /// </summary>
    private bool claimButtonCanBePressed;

    /// <summary>
    /// The item won by the current pick, filled by updateFreeField.
    /// </summary>
    private string freeItem;

    private List<Animator> freeGiftAnimators = new List<Animator>();

    /// <summary>
    /// Marks a deal that follows a watched ad, so the next pick is recorded under the ad reward
    /// key; cleared when the panel moves out.
    /// </summary>
    private bool isAwardingAdRewardGift;

    public static bool freeGiftEnabled()
    {
        if (PlaytimeOverseer.isReleaseBuild())
        {
            return EnvironmentController.boolForKey("enable free gift in release");
        }
        
        return EnvironmentController.boolForKey("enable free gift in dev");
    }

    public static bool isEligibleForFreeGift()
    {
        if (!TimeController.timeIsOnline()) return false;
        if (!freeGiftEnabled()) return false;

        if (!GameStateController.itemIsUnlocked(GameStateLocks.freeGifts)) return false;

        return true;
    }

    public static bool canShowFreeGiftInUI()
    {
        if (!isEligibleForFreeGift()) return false;

        if (!TimeController.shouldRewardFreeGift("")) return false;

        return true;
    }

    public static bool canShowFreeGiftAdOfferInUI()
    {
        if (!isEligibleForFreeGift()) return false;

        if (!TimeController.shouldRewardFreeGift("ad_offer")) return false;

        return true;
    }

    public static void showFreeGift()
    {
        MenuController.showUI("FreeGiftPanel");
    }

    public static void showFreeGiftAfterAd()
    {
        AdNetworkController.showVideoAdWithWait("adPlacement_rewardedVideo_firstDaily", null, (int amount) =>
        {
            // This path records the ad reward before opening the panel but does not set
            // isAwardingAdRewardGift, so the pick made afterwards is recorded under the regular
            // key.
            TimeController.didRewardFreeGift("ad_offer");
            PiffleAnalyticsController.instance.logEventPostAdAction(true, "adPlacement_rewardedVideo_firstDaily");

            MenuController.showUI("FreeGiftPanel");
        });
    }

    public void panelWillMoveIn()
    {
        // Reset at each deal, including the second deal after an ad, before any draws are made.
        LootDropTableController.instance.resetBag("freegift_loot_drop");

        claimOverlay.SetActive(false);
        claimBanner.SetActive(true);
        mainBannerParent.SetActive(true);

        secondGiftAdButton.SetActive(false);

        claimButtonCanBePressed = true;

        claimAnimator.moveToFront();

        // initialize the object pool if necessary
        if (crateButtonPool == null)
        {
            // Sized for the nine crates dealt below.
            crateButtonPool = new TypedObjectPool<FreeGiftCrateButton>(templateButton, 9);
        }

        crateButtonPool.reset();

        for (int i = 0; i < 9; i++)
        {
            FreeGiftCrateButton itemInList = crateButtonPool.nextItem();
            // A pooled name containing "(Clone)" gets the slot number in its place, so
            // "Crate(Clone)" becomes "Crate3"; names already renamed on an earlier deal stay as
            // they are.
            itemInList.gameObject.name = itemInList.gameObject.name.Replace("(Clone)", i.ToString());
            itemInList.resetButton(i);
        }

        // Must follow the reset loop, since it collects the animators of the crates just dealt.
        getCrateAnimators();
    }

    public void panelDidMoveIn()
    {
        pulseCrates();
    }

    public void panelDidMoveOut()
    {
        isAwardingAdRewardGift = false;
    }

    void updateFreeField()
    {
        freeItem = string.Empty;
	    
        // Up to ten draws are made; the first item AwardPanelController reports as available is
        // expanded and kept.
        for (int i = 0; i < 10; i ++)
        {
            if (string.IsNullOrEmpty(freeItem))
            {
                string item = LootDropTableController.instance.dropLootFromBag("freegift_loot_drop");

                if (AwardPanelController.itemIsAvailable(item))
                {
                    freeItem = AwardPanelController.expandLootItem(item);
                    return;
                }
            }
        }
	    
        // Used when none of the draws was available.
        if (string.IsNullOrEmpty(freeItem))
        {
            freeItem = AwardPanelController.lootItemOfLastResort();
        }
    }

    public void crateButtonDidPress(FreeGiftCrateButton crateButtonPressed)
    {
        if (!claimButtonCanBePressed)
        {
            return;
        }

        claimButtonCanBePressed = false;

        // Every pooled crate is locked at once, so no second tap reaches this handler.
        for (int i = 0; i < crateButtonPool.Count; i++)
        {
            crateButtonPool[i].canTap = false;
        }
        
        CloseButton.show(false);
        claimOverlay.SetActive(true);
        claimCurrentGiftButton.SetActive(true);

        stopPulsingCrates();

        SoundController.playSoundEvent("UI_Award_Panel_Appear_x1");

        if (claimHighlightCrate == null)
        {
            GameObject go = Instantiate(templateButton.gameObject, claimCrateParent, false);
            go.SetActive(true);
            claimHighlightCrate = go.GetComponent<FreeGiftCrateButton>();
        }

        claimHighlightCrate.resetButton(-1);
        claimHighlightCrate.gameObject.SetActive(true);

        updateFreeField();

        // The highlight copy and the tapped crate both show the same won item.
        claimHighlightCrate.setItem(freeItem);

        crateButtonPressed.setItem(freeItem);

        // The reward key, award source and analytics differ between a regular pick and a pick
        // after an ad.
        if (isAwardingAdRewardGift)
        {
            TimeController.didRewardFreeGift("ad_offer");
            AwardPanelController.awardItemNoFanfare(freeItem, 1, "free_gift_ad_offer", 0);
            PiffleAnalyticsController.instance.logEventPostAdAction(true, "adPlacement_rewardedVideo_secondDaily");
        }
        else
        {
            TimeController.didRewardFreeGift("");
            AwardPanelController.awardItemNoFanfare(freeItem, 1, "free_gift", 0);
            SegmentController.freeGiftDidAward();
        }

        crateButtonPressed.animator.CrossFade("FreeGiftCrate_Hide", 0.05f);
        claimHighlightCrate.animator.CrossFade("FreeGiftCrate_Reveal", 0.05f);

        // The highlight starts over the tapped crate, because its parent is moved there and it
        // sits at the parent's origin.
        claimCrateParent.position = crateButtonPressed.transform.position;
        claimHighlightCrate.transform.localPosition = Vector3.zero;

        claimAnimator.goForward();

        float delay = 0.2f;
        // The other crates open one by one, the first after 0.2 s and each next 0.05 s later, so
        // with eight others the last opens at 0.55 s; each shows its own draw.
        for (int i = 0; i < crateButtonPool.Count; i++)
        {
            if (crateButtonPool[i].index == crateButtonPressed.index)
            {
                continue;
            }

            // A copy of i is captured so each delayed call refers to its own crate.
            int index = i;

            AnimationHelper.playAfterDelay(this, delay, () => {
                crateButtonPool[index].animator.CrossFade("FreeGiftCrate_BoingPop", 0.05f);
                crateButtonPool[index].setItem(getLoopDropForOtherOptions());
            });

            delay += 0.05f;
        }
    }

    private string getLoopDropForOtherOptions()
    {
        // Unlike updateFreeField, this skips the availability check; these items are only
        // displayed and are not passed to the award call.
        string item = LootDropTableController.instance.dropLootFromBag("freegift_loot_drop");
        return AwardPanelController.expandLootItem(item);
    }

    public bool shouldShowAdOffer()
    {
        if (!AdNetworkController.adPlacementIsAvailable("adPlacement_rewardedVideo_secondDaily")) return false;

        return canShowFreeGiftAdOfferInUI();
    }

    public void adOfferButtonWasPressed()
    {
        CloseButton.show(false);

        // The close button stays hidden while the video runs and is shown again if the ad fails.
        AdNetworkController.showVideoAdWithWait("adPlacement_rewardedVideo_secondDaily", showAdOfferVideoAdFailed, (int amount) =>
        {
            isAwardingAdRewardGift = true;

            CloseButton.show(false);
            // A successful ad re-deals the grid for the second pick and starts the pulse straight
            // away.
            panelWillMoveIn();
            pulseCrates();
        });
    }

    private void showAdOfferVideoAdFailed()
    {
        CloseButton.show(true);
    }

    private void getCrateAnimators()
    {
        freeGiftAnimators.Clear();

        for (int i = 0; i < crateButtonPool.Count; i++)
        {
            if (crateButtonPool[i].animator != null)
            {
                freeGiftAnimators.Add(crateButtonPool[i].animator);
            }
        }

        // Shuffling gives a random pulse order, since pulseCrates staggers by position in this
        // list.
        freeGiftAnimators.Shuffle();

        for (int i = 0; i < freeGiftAnimators.Count; i++)
        {
            freeGiftAnimators[i].CrossFade("FreeGiftCrate_Idle", 0.05f);
            
            // Update(0) applies the crossfade immediately rather than on the next animator tick.
            freeGiftAnimators[i].Update(0f);
        }
    }

    private void pulseCrates()
    {
        for (int i = 0; i < freeGiftAnimators.Count; i++)
        {
            freeGiftAnimators[i].Update(0f);

            animatePulseAfterDelay(freeGiftAnimators[i], i * pulseDelay);
        }
    }

    private void animatePulseAfterDelay(Animator animator, float delay)
    {
        AnimationHelper.playAfterDelay(this, delay, () =>
        {
            animator.CrossFade("FreeGiftCrate_Pulse", 0.05f);
        });
    }

    private void stopPulsingCrates()
    {
        // Halts coroutines on this component, then forces each collected crate back to idle.
        StopAllCoroutines();

        for (int i = 0; i < freeGiftAnimators.Count; i++)
        {
            freeGiftAnimators[i].CrossFade("FreeGiftCrate_Idle", 0.05f);

            freeGiftAnimators[i].Update(0f);
        }
    }

    public void claimButtonWasPressed()
    {
        NotificationServer.instance.postNotification("FreeDailyGiftClaimed");

        // The ad offer needs both an available ad placement and a passing ad-offer gift check.
        if (shouldShowAdOffer())
        {
            mainBannerParent.SetActive(false);

            // The claim animation plays backwards, the buttons and banner are swapped while
            // hidden, and it plays forward again with the ad button showing.
            claimAnimator.goReverse(()=>
            {
                claimCurrentGiftButton.SetActive(false);

                secondGiftAdButton.SetActive(true);

                claimBanner.SetActive(false);
                claimAnimator.goForward();

                CloseButton.show(true);
            });
        }
        else
        {
            claimAnimator.goReverse();
            // With no ad offer, the panel closes through the shared close button.
            SingletonMono<CloseButton>.instance.closeButtonWasPressed();
        }
    }
}

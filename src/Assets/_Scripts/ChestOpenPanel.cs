/*
 * Shows a reward chest, lets the player open it, and reveals the reward items one by one before a
 * claim button appears. A static entry point filters the rewards and passes them through a context
 * dictionary to MenuController, and the panel methods then set up the chest, fill pooled item
 * slots, grant the rewards and run the reveal. The rewards are granted in panelDidMoveIn, before
 * the player opens the chest; the open, pop and claim steps only drive visuals and sounds. The pop
 * chain walks the pooled items one after another and, when it runs out, shrinks the chest and
 * shows the claim button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SVGImporter;

public sealed class ChestOpenPanel : MonoBehaviour
{
    /// <summary>
    /// Upper bound on reward slots; panelWillMoveIn drops any rewards beyond the ninth.
    /// </summary>
    private const int MaxItemCount = 9;
    /// <summary>
    /// Duration in seconds shared by every pop and shrink, and by the wait before finish retries.
    /// </summary>
    private const float AnimDuration = 0.25f;

    [Header("Chest")]
    public ChestObjectSwap[] chests;
    public Transform bigChestHolder;

    [Header("Award Items")]
    public ChestOpenItem templateItem;

    [Header("Buttons")]
    public GameObject claimButton;
    public Transform openButton;

    [Header("Animation")]
    public SimpleAnimator openAnimator;
    public Animator characterUIAnimator;
    public SVGImage characterSVG;
    public SVGAsset excitedFrame01;
    public SVGAsset excitedFrame02;
    public SVGImage piffleBallSVG;

    /// <summary>
    /// Counts piffle bounces so that the happy sound plays on every other bounce, starting with the
    /// first.
    /// </summary>
    private int playSoundCount;
    private ChestObjectSwap currentChest;
    /// <summary>
    /// Scale of the big chest holder, recorded once at first setup and restored each time the panel
    /// moves in, because the pop and shrink animations change it.
    /// </summary>
    private Vector3 chestScale;
    private bool hasBooted;
    private List<string> rewards = new List<string>();
    private Action completion;
    private string rewardSource;
    /// <summary>
    /// Created lazily in panelWillMoveIn, holding MaxItemCount items cloned from templateItem.
    /// </summary>
    private TypedObjectPool<ChestOpenItem> itemPool;
    /// <summary>
    /// Reads a feature flag, choosing the release key or the dev key by build type.
    /// </summary>
    public static bool useChestOpen()
    {
        if (PlaytimeOverseer.isReleaseBuild())
        {
            return EnvironmentController.boolForKey("enable new chest award in release");
        }
        else
        {
            return EnvironmentController.boolForKey("enable new chest award in dev");
        }
    }

    public static void showChestOpen(List<string> rewards, string source, BoxType box = BoxType.standard, Action completion = null)
    {
        // Walks backwards so that RemoveAt does not skip the element that shifts into the removed
        // slot. Entries shorter than three characters are removed from the caller's own list.
        for (int iter = rewards.Count - 1; iter >= 0; iter--)
        {
            if (rewards[iter].Length < 3)
            {
                MDebug.LogError(string.Format("INVALID REWARD FOUND: >{0}<, this has been ignored but someone should check why it is here", rewards[iter]));
                rewards.RemoveAt(iter);
            }
        }
        // These keys must match the ones read in setPanelContext, where "box" is cast straight
        // back to BoxType.
        var context = new Dictionary<string, object>();
        context["action"] = completion;
        context["rewards"] = rewards;
        context["box"] = box;
        context["source"] = source;

        MenuController.showUI("ChestOpenPanel", context);
    }

    public void setPanelContext(object context)
    {
        var theContext = context as Dictionary<string, object>;
        // Completion may be null; panelDidMoveOut checks for this before invoking it.
        completion = theContext["action"] as Action;
        rewards.Clear();
        // Copies into the field list, so later changes to the caller's list do not affect this
        // panel.
        rewards.AddRange(theContext["rewards"] as List<string>);
        var boxType = (BoxType)theContext["box"];
        NotificationServer.instance.postNotification("RewardChestOpened", boxType);

        // Keeps the chest whose type matches the box and hides all the others; if several match,
        // the last one wins.
        for (int iter = 0; iter < chests.Length; iter++)
        {
            if (chests[iter].type == boxType)
            {
                currentChest = chests[iter];
            }
            else
            {
                chests[iter].hide();
            }
        }

        rewardSource = theContext["source"] as string;
        // A null or empty source falls back to "free_gift" for the award calls.
        if (string.IsNullOrEmpty(rewardSource))
        {
            rewardSource = "free_gift";
        }

        // Records the scale only on the first setup, so later setups do not capture a scale left
        // over from an animation.
        if (!hasBooted)
        {
            chestScale = bigChestHolder.localScale;
            hasBooted = true;
        }
    }

    public void panelWillMoveIn()
    {
        // Shows the chest closed before the reveal.
        currentChest.openChest(false);

        characterSVG.vectorGraphics = excitedFrame01;
        characterUIAnimator.Play("Character_UI_ChestOpenPanel_Reset");

        if (itemPool == null)
        {
            itemPool = new TypedObjectPool<ChestOpenItem>(templateItem, MaxItemCount);
        }

        // Resets the pool, then draws and clears all nine items, so no slot keeps an item from an
        // earlier showing before the new rewards are set.
        itemPool.reset();

        for (int iter = 0; iter < MaxItemCount; iter++)
        {
            var temp = itemPool.nextItem();
            temp.reset();
        }

        for (int iter = 0; iter < rewards.Count; iter++)
        {
            // Stops at the pool size; with 12 rewards only the first 9 get slots.
            if (iter >= itemPool.Count)
            {
                break;
            }

            // Random-drop entries are expanded to a concrete item id before any pattern
            // substitution.
            var rewardID = AwardPanelController.expandRandomDropItems(rewards[iter]);
            MDebug.LogSeaFoam("[ChestOpenPanel] TRY ITEM: " + rewardID);
            itemPool[iter].setItem(replaceItemIfNecessary(rewardID));
        }

        openButton.gameObject.SetActive(false);
        claimButton.SetActive(false);
        // Restores the chest scale saved in setPanelContext.
        bigChestHolder.localScale = chestScale;

        openAnimator.moveToFront();

        // Reset so the bounce sound pattern restarts on each showing.
        playSoundCount = 0;
    }

    private void triggerAwardSounds(bool isPlaying)
    {
        if (isPlaying)
        {
            // Chooses the sound by reward count: 7 or more uses x20, 2 to 6 uses x10, and 0 or 1
            // uses x1. It counts rewards rather than filled slots, so 12 rewards still picks x20.
            int num_added_items = rewards.Count;
            if (num_added_items >= 7)
            {
                SoundController.playSoundEvent("UI_Award_Panel_Appear_x20");
            }
            else if (num_added_items >= 2)
            {
                SoundController.playSoundEvent("UI_Award_Panel_Appear_x10");
            }
            else
            {
                SoundController.playSoundEvent("UI_Award_Panel_Appear_x1");
            }

            // This loop is stopped through the false branch, which panelWillMoveOut calls.
            SoundController.playLoopingEvent("UI_Award_Panel_Loop", "UI_Award_Panel_Loop",null);
        }
        else
        {
            SoundController.stopLoopingEvent("UI_Award_Panel_Loop");
        }
    }

    /// <summary>
    /// Returns the id unchanged unless it is a generic pattern unlock and no pattern is left to
    /// unlock; in that case it substitutes a loot drop from PowerupController.
    /// </summary>
    private string replaceItemIfNecessary(string itemID)
    {
        if (!CraftingController.isGenericPatternUnlock(itemID))
        {
            return itemID;
        }

        if (CraftingController.instance.patternIsAvailableToUnlock())
        {
            return itemID;
        }

        // The reward is no longer valid because the pattern is unlocked
        return PowerupController.chestLootDrop(true, true, "bouncevision");
    }

    public void panelDidMoveIn()
    {
        // Grants each filled slot's item, with no fanfare, as the panel arrives, so the rewards
        // are given before the chest is opened on screen.
        for (int iter = 0; iter < itemPool.Count; iter++)
        {
            if (itemPool[iter].hasItem())
            {
                AwardPanelController.awardItemNoFanfare(itemPool[iter].itemID, itemPool[iter].count, rewardSource);
            }
        }

        characterUIAnimator.Play("Character_UI_ChestOpenPanel_Idle_01");

        openButton.gameObject.SetActive(true);
        // Pops the chest first, then pops the open button once the chest's pop completes.
        BoingPopper.boingPop(bigChestHolder, 1.1f, AnimDuration, delegate ()
        {
            BoingPopper.boingPop(openButton, 1.1f, AnimDuration);
        });
    }

    public void panelWillMoveOut()
    {
        triggerAwardSounds(false);
    }

    public void panelDidMoveOut()
    {
        if (completion != null)
        {
            completion();
        }
    }

    /// <summary>
    /// Runs as a chain: each item's appear callback pops the next index, alternating between the
    /// two chest pop animations. The chain calls finish either past the last slot or at the first
    /// slot with no item.
    /// </summary>
    private void popItemFromChest(int index = 0, bool crossfade = false)
    {
        if (index >= itemPool.Count)
        {
            finish();
            return;
        }

        if (itemPool[index].hasItem())
        {
            if (crossfade)
            {
                characterUIAnimator.CrossFade("ChestScalePop_1", 0.05f);
            }
            else
            {
                characterUIAnimator.CrossFade("ChestScalePop_2", 0.05f);
            }

            itemPool[index].appear(delegate ()
            {
                popItemFromChest(index + 1, !crossfade);
            });
        }
        else
        {
            finish();
        }
    }

    private void finish()
    {
        // If boingShrink returns false, finish retries after AnimDuration until it returns true;
        // on success, the callback shows the claim button and pops it.
        if (!BoingPopper.boingShrink(bigChestHolder, 1.1f, AnimDuration, delegate ()
        {
            claimButton.SetActive(true);
            BoingPopper.boingPop(claimButton.transform, 1.1f, AnimDuration);
        }))
        {
            AnimationHelper.playAfterDelay(this, AnimDuration, finish);
        }
    }

    public void openButtonWasPressed()
    {
        characterUIAnimator.CrossFade("Character_UI_ChestOpenPanel_Open", 0.05f);

        openAnimator.goForward(null);

        // Shows the prepared piffle graphic while the open animation plays; callToPopItem swaps
        // the normal graphic back in before the first item pops.
        piffleBallSVG.vectorGraphics = CraftingController.instance.currentPifflePreparedSVG();
    }

    public void callToPopItem()
    {
        piffleBallSVG.vectorGraphics = CraftingController.instance.currentPiffleSVG();
        popItemFromChest();
    }

    public void playSoundOnPiffleBounce()
    {
        // Plays on counts 0, 2, 4 and so on, which is every other bounce.
        if (playSoundCount % 2 == 0)
        {
            SoundController.playSoundEvent("UI_Character_Happy_Piffle");
        }

        playSoundCount++;
    }

    public void openChest()
    {
        // Passing true shows the chest open; this is paired with the second excited frame and the
        // thrown piffle graphic.
        currentChest.openChest(true);
        characterSVG.vectorGraphics = excitedFrame02;
        piffleBallSVG.vectorGraphics = CraftingController.instance.currentPiffleThrownSVG();

        triggerAwardSounds(true);
    }

    public void claimButtonWasPressed()
    {
        // Closes the panel through the shared close button, then fades the character out.
        CloseButton.instance.closeButtonWasPressed();

        characterUIAnimator.CrossFade("Character_UI_ChestOpenPanel_FadeOut", 0.05f);
    }
}

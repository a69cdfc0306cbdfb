/*
 * A singleton parent that creates and recycles the floating numbers shown over blocks. Damage,
 * big-bonus and small-bonus UIs each have their own FIFO queue. The next* methods dequeue a
 * waiting instance or else instantiate the prefab under this object's transform, and the return*
 * methods enqueue finished instances for reuse. Count labels are always freshly instantiated and
 * never pooled. Two frames after Start, preloadPool fills the damage queue. popBigBonus and
 * popSmallBonus localize text, take a bonus UI, place it at a source and show it.
 */
using UnityEngine;
using System.Collections.Generic;
using MustHaveUnityPackageCentralTools;

/// <summary>
/// Entity in charge of number pooling and called to instantiate numbers. Parent of number objects.
/// </summary>
public sealed class BlockNumberParent : SingletonMono<BlockNumberParent>
{

    public GameObject countLabelPrefab;

    public BlockDamageUI damageUIPrefab;
    public BlockBonusUI bonusUIPrefab;
    public BlockBonusUI smallBonusUIPrefab;

    /// <summary>
    /// These are initial capacities only; a queue grows past them if more instances are returned.
    /// </summary>
    private Queue<BlockDamageUI> blockDamageUIQueue = new Queue<BlockDamageUI>(128);
    private Queue<BlockBonusUI> blockBonusUIQueue = new Queue<BlockBonusUI>(32);
    private Queue<BlockBonusUI> smallBlockBonusUIQueue = new Queue<BlockBonusUI>(32);

    /// <summary>
    /// The number of inactive damage UIs built up front; zero or less skips preloading.
    /// </summary>
    public int preloadDamageCount = 50;

    void Start()
    {
        AnimationHelper.playAfterFrames(this, 2, preloadPool);
    }

    void preloadPool()
    {
        var thisTransform = SingletonMono<BlockNumberParent>.instance.transform;
        for (int i = 0; i < preloadDamageCount; i++)
        {
            var newDamageUIObject = Instantiate(SingletonMono<BlockNumberParent>.instance.damageUIPrefab.gameObject, thisTransform, false);
            newDamageUIObject.SetActive(false);
            // Each preloaded instance enters the queue already inactive, so later
            // nextBlockDamageUI calls dequeue it instead of instantiating.
            returnBlockDamageUIToPool(newDamageUIObject.GetComponent<BlockDamageUI>());
        }
    }


    public static SVGDigitDisplay nextBlockCountLabel()
    {
        var thisTransform = SingletonMono<BlockNumberParent>.instance.transform;
        var blockObject = Instantiate(SingletonMono<BlockNumberParent>.instance.countLabelPrefab.gameObject, thisTransform, false);

        return blockObject.GetComponent<SVGDigitDisplay>();
    }


    /// <summary>
    /// A pooled instance comes back exactly as it was enqueued (inactive after animationFinished);
    /// BlockDamageUI.show reactivates it.
    /// </summary>
    public static BlockDamageUI nextBlockDamageUI()
    {
        if (SingletonMono<BlockNumberParent>.instance.blockDamageUIQueue.Count > 0)
            return SingletonMono<BlockNumberParent>.instance.blockDamageUIQueue.Dequeue();

        var thisTransform = SingletonMono<BlockNumberParent>.instance.transform;
        var blockObject = Instantiate(SingletonMono<BlockNumberParent>.instance.damageUIPrefab.gameObject, thisTransform, false);

        return blockObject.GetComponent<BlockDamageUI>();
    }


    /// <summary>
    /// This neither deactivates nor resets the instance; BlockDamageUI.animationFinished
    /// deactivates it before calling here.
    /// </summary>
    public static void returnBlockDamageUIToPool(BlockDamageUI theDamageUI)
    {
        SingletonMono<BlockNumberParent>.instance.blockDamageUIQueue.Enqueue(theDamageUI);
    }


    public static BlockBonusUI nextBlockBonusUI()
    {
        if (SingletonMono<BlockNumberParent>.instance.blockBonusUIQueue.Count > 0)
            return SingletonMono<BlockNumberParent>.instance.blockBonusUIQueue.Dequeue();

        var thisTransform = SingletonMono<BlockNumberParent>.instance.transform;
        var blockObject = Instantiate(SingletonMono<BlockNumberParent>.instance.bonusUIPrefab.gameObject, thisTransform, false);

        return blockObject.GetComponent<BlockBonusUI>();
    }


    /// <summary>
    /// Enqueues the bonus UI as it is, without deactivating it.
    /// </summary>
    public static void returnBlockBonusUIToPool(BlockBonusUI theBonusUI)
    {
        SingletonMono<BlockNumberParent>.instance.blockBonusUIQueue.Enqueue(theBonusUI);
    }


    /// <summary>
    /// Toggles the whole parent, so every number instantiated beneath it, pooled or showing, is
    /// hidden or shown with it.
    /// </summary>
    public static void showBlockNumbers(bool doShow)
    {
        SingletonMono<BlockNumberParent>.instance.gameObject.SetActive(doShow);
    }


    public static BlockBonusUI nextSmallBlockBonusUI()
    {
        if (SingletonMono<BlockNumberParent>.instance.smallBlockBonusUIQueue.Count > 0)
            return SingletonMono<BlockNumberParent>.instance.smallBlockBonusUIQueue.Dequeue();

        var thisTransform = SingletonMono<BlockNumberParent>.instance.transform;
        var blockObject = Instantiate(SingletonMono<BlockNumberParent>.instance.smallBonusUIPrefab.gameObject, thisTransform, false);

        return blockObject.GetComponent<BlockBonusUI>();
    }


    public static void returnSmallBlockBonusUIToPool(BlockBonusUI theBonusUI)
    {
        SingletonMono<BlockNumberParent>.instance.smallBlockBonusUIQueue.Enqueue(theBonusUI);
    }


    public static void popBigBonus(string bonusKey, string bonusAmountKey, int amount, Transform source)
    {
        string bonusString = LocalizationController.stringForKey(bonusKey);
        // The amount template's "<1>" placeholder is replaced by amount; for example, a template
        // "x<1>" with amount 3 becomes "x3".
        string bonusAmountString = LocalizationController.stringForKey(bonusAmountKey).Replace("<1>", amount.ToString());

        BlockBonusUI bonus = BlockNumberParent.nextBlockBonusUI();
        bonus.transform.position = source.position;
        bonus.show(bonusString, bonusAmountString);
        // Moving it to the last sibling puts the newest bonus after every other number under this
        // parent.
        bonus.transform.SetAsLastSibling();
    }


    /// <summary>
    /// Same steps as popBigBonus, but drawing from the small-bonus pool.
    /// </summary>
    public static void popSmallBonus(string bonusKey, string bonusAmountKey, int amount, Transform source)
    {
        string bonusString = LocalizationController.stringForKey(bonusKey);
        string bonusAmountString = LocalizationController.stringForKey(bonusAmountKey).Replace("<1>", amount.ToString());

        BlockBonusUI bonus = BlockNumberParent.nextSmallBlockBonusUI();
        bonus.transform.position = source.position;
        bonus.show(bonusString, bonusAmountString);
        bonus.transform.SetAsLastSibling();
    }
}

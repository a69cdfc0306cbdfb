/*
 * Shows the current level's objective with one icon per objective mode, a count label, and a fill
 * bar that eases toward the completed fraction. While enabled it listens for notifications: it
 * refreshes on count changes and on block destruction, and flashes the bar in warning colours when
 * blocks are low and the bar is nearly full. When there is no level, or a special level is
 * playing, it shows only the clear-all icon with an empty label.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public sealed class ObjectiveDisplay : MonoBehaviour
{
    [Header("Objective Icons")]
    public GameObject objectiveClear;
    public GameObject objectiveGems;
    public GameObject objectivePinatas;
    public GameObject objectivePineapples;
    public GameObject objectiveOozes;
    public GameObject objectivePainting;


    [Header("Objectives - Shared")]
    public string labelFormat = "{0}/{1}";
    public Text label;
    public Text completionLabel;
    public SimpleAnimator objectiveAnimator;
    public SimpleAnimator completionAnimator;

    [Header("Objectives - Fill Bar")]
    public Image fillBar;
    public Image fillBarChild;
    public float minEaseVelocity;
    public float maxEaseVelocity;
    /// <summary>
    /// Completed fraction the bar eases toward in Update; updateDisplay sets it.
    /// </summary>
    private float targetFill;

    [Header("Objectives - Warning Effect")]
    public float warningThreshold = 0.9f;
    public float warningLoopTime = 1.0f;
    public Color warningColor;
    public Color warningColorChild;
    public AnimationCurve warningColorChange;
    private Color fillBaseColor;
    private Color fillChildBaseColor;
    private Coroutine warningRoutine;

    /// <summary>
    /// The base colours are captured only on the first enable, so they always hold the inspector
    /// colours rather than warning colours.
    /// </summary>
    bool boostrapped = false;

    void OnEnable()
    {
        // The animator is reset before the refresh so that a re-enabled display starts from its
        // resting state.
        objectiveAnimator.stopAndMoveToFront();
        updateDisplay();
        NotificationServer.instance.addObserver(gameObject, "ObjectiveCurrentCountChanged", ObjectiveCurrentCountChanged);
        NotificationServer.instance.addObserver(gameObject, "BlockWasDestroyed", updateDisplay);
        NotificationServer.instance.addObserver(gameObject, "LowBlocksStateUpdated", checkToFlashBillBar);

        if (!boostrapped)
        {
            fillBaseColor = fillBar.color;
            fillChildBaseColor = fillBarChild.color;
            boostrapped = true;
        }
    }

    void OnDisable()
    {
        NotificationServer.instance.removeObserver(gameObject, "ObjectiveCurrentCountChanged");
        NotificationServer.instance.removeObserver(gameObject, "BlockWasDestroyed");
        NotificationServer.instance.removeObserver(gameObject, "LowBlocksStateUpdated");
        // Stops any running warning loop and restores the base colours, so the display never comes
        // back tinted.
        resetFillBarColors();
    }

    void Update()
    {
        if (fillBar.fillAmount != targetFill)
        {
            // Speed scales with the remaining gap. With min 0.5, max 2 and a gap of 0.5, the speed
            // is 1.25 per second, so large jumps move faster and the ease slows near the target.
            float speed = Mathf.Lerp(minEaseVelocity, maxEaseVelocity, Mathf.Abs(targetFill - fillBar.fillAmount));
            float currentFill = Mathf.MoveTowards(fillBar.fillAmount, targetFill, speed * Time.deltaTime);
            fillBar.fillAmount = currentFill;
            fillBarChild.fillAmount = currentFill;
        }
    }

    void ObjectiveCurrentCountChanged()
    {
        playObjectiveAnimator();
        updateDisplay();
    }

    public void updateDisplay()
    {
        // If the overseer instance is missing, the null-conditional yields null and the fallback
        // below is used.
        LevelMeta theMeta = SingletonMono<PlaytimeOverseer>.instance?.currentLevel();
        if (theMeta == null || SingletonMono<PlaytimeOverseer>.instance.isPlayingSpecialLevel())
        {
            label.text = string.Empty;
            objectiveClear.SetActive(true);
            objectiveGems.SetActive(false);
            objectivePinatas.SetActive(false);
            objectivePineapples.SetActive(false);
            objectiveOozes.SetActive(false);
            objectivePainting.SetActive(false);
            return;
        }

        LevelObjectiveMode mode = theMeta.objectiveMode;

        // Each call activates its icon only when it matches the mode and hides it otherwise, so at
        // most one icon shows.
        updateObjectiveDisplayForObjectiveMode(objectiveClear, mode, LevelObjectiveMode.clearAll);
        updateObjectiveDisplayForObjectiveMode(objectiveGems, mode, LevelObjectiveMode.gems);
        updateObjectiveDisplayForObjectiveMode(objectivePinatas, mode, LevelObjectiveMode.pinatas);
        updateObjectiveDisplayForObjectiveMode(objectivePineapples, mode, LevelObjectiveMode.pineapples);
        updateObjectiveDisplayForObjectiveMode(objectiveOozes, mode, LevelObjectiveMode.oozes);
        updateObjectiveDisplayForObjectiveMode(objectivePainting, mode, LevelObjectiveMode.painting);
    }

    private void updateObjectiveDisplayForObjectiveMode(GameObject target, LevelObjectiveMode levelObjective,
        LevelObjectiveMode objectiveForIcon)
    {
        if (target != null)
        {
            if (levelObjective == objectiveForIcon)
            {
                target.SetActive(true);

                string labelMessage = string.Empty;
                float fillValue = 0f;

                if (SingletonMono<PlaytimeOverseer>.instance != null)
                {
                    int objectiveTotalCount = SingletonMono<PlaytimeOverseer>.instance.objectiveTotalCount;
                    // The count is clamped to the total, so 12 of 10 shows as "10/10" and the fill
                    // never passes 1.
                    int objectiveCurrentCount = Mathf.Min(SingletonMono<PlaytimeOverseer>.instance.objectiveCurrentCount,
                        objectiveTotalCount);

                    labelMessage = string.Format(labelFormat, objectiveCurrentCount, objectiveTotalCount);
                    fillValue = (float)objectiveCurrentCount / (float)objectiveTotalCount;
                }

                label.text = labelMessage;
                if (completionLabel != null)
                {
                    completionLabel.text = labelMessage;
                }

                targetFill = fillValue;
                // A zero target snaps the bar instead of easing it, so a reset count does not
                // visibly drain from the old value.
                if (Mathf.Approximately(targetFill, 0.0f))
                {
                    forceFillBarToFillAmount();
                }
            }
            else
            {
                target.SetActive(false);
            }
        }
    }

    public void forceFillBarToFillAmount()
    {
        fillBar.fillAmount = targetFill;
        fillBarChild.fillAmount = targetFill;
    }

    private void playObjectiveAnimator()
    {
        // A count of zero skips the pulse and the sound, so a reset is not announced.
        if (SingletonMono<PlaytimeOverseer>.instance.objectiveCurrentCount != 0)
        {
            objectiveAnimator.goForward(null);
            SoundController.playSoundEvent("UI_ObjectiveCount_Updated", null);
        }
    }

    void checkToFlashBillBar(object note)
    {
        // The notification payload is a bool for the low-blocks state. With threshold 0.9, 9 of 10
        // (0.9) counts as near full.
        bool isLowBlocks = (bool)note;
        bool isNearFull = targetFill >= warningThreshold;
        if (isLowBlocks && isNearFull)
        {
            // Only one warning loop runs at a time; repeated notifications leave the existing loop
            // running.
            if (warningRoutine == null)
            {
                warningRoutine = StartCoroutine(warningLoop());
            }
        }
        else
        {
            resetFillBarColors();
        }
    }

    private void resetFillBarColors()
    {
        // Stops every coroutine on this component, which includes the warning loop.
        StopAllCoroutines();
        warningRoutine = null;
        fillBar.color = fillBaseColor;
        fillBarChild.color = fillChildBaseColor;
    }

    private IEnumerator warningLoop()
    {
        float timer = 0.0f;
        float alpha = 0.0f;

        // Repeats forever. Each cycle sweeps alpha up over warningLoopTime, and the curve maps
        // alpha to how far each colour blends toward its warning colour.
        while (true)
        {
            timer = 0.0f;

            while (timer < warningLoopTime)
            {
                timer += Time.deltaTime;
                alpha = timer / warningLoopTime;

                fillBar.color = Color.Lerp(fillBaseColor, warningColor, warningColorChange.Evaluate(alpha));
                fillBarChild.color = Color.Lerp(fillChildBaseColor, warningColorChild, warningColorChange.Evaluate(alpha));

                yield return null;
            }
        }
    }
}

/*
 * One world's section in the journey list. bootstrap binds it to a world and picks its height from
 * the size configs. updateDisplay refreshes the title, the star and hero-star totals, and any live
 * buttons. loadInButtons and unloadButtons borrow level buttons from the panel's pool and give
 * them back. isShowing keeps a frame from spawning twice or returning buttons it never took.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class HeroesJourneyWorldFrame : MonoBehaviour
{
    [Header("World Information")]
    public RectTransform frameRectTransform;
    public Transform buttonParent;
    [Header("World Information")]
    public Text worldNameLabel;
    public Text starProgressLabel;
    public GameObject heroStarProgressParent;
    public Text heroStarProgressLabel;

    [Header("Frame Sizing")]
    public LayoutElement frameLayout;
    public List<WorldFrameSizeConfig> frameSizeConfigs;
    
    /// <summary>
    /// bootstrap runs its body only once, so a frame keeps the first world it was given.
    /// </summary>
    private bool bootstrapped;

    private bool isShowing;

    /// <summary>
    /// Set only by bootstrap; updateDisplay and spawnLoop read it, so they need bootstrap called
    /// first.
    /// </summary>
    private WorldMeta theWorld;
    private List<HeroesJourneyLevelButton> currentButtons = new List<HeroesJourneyLevelButton>();

    public void bootstrap(WorldMeta theWorld)
    {
        if (!bootstrapped)
        {
            bootstrapped = true;
            this.theWorld = theWorld;

            int count = theWorld.totalLevels();
            bool didMatch = false;

            // The first config whose levelCount equals the world's level total sets the height;
            // later matches are ignored.
            for (int i = 0; i < frameSizeConfigs.Count; i++)
            {
                if (!didMatch)
                {
                    if (frameSizeConfigs[i].levelCount == count)
                    {
                        frameLayout.preferredHeight = frameSizeConfigs[i].frameHeight;
                        didMatch = true;
                    }
                }
            }

            if (!didMatch)
            {
                // With no match the height stays as it was and only an error is logged.
                MDebug.LogError($"[HeroesJourneyWorldFrame] could not find a matching configured frame size for world with level count {count}");    
            }
        }        
    }

    public void updateDisplay()
    {        
        bool isHeroModeUnlocked = HeroesJourneyController.isHeroStarModeUnlocked(theWorld);
        for (int i = 0; i < currentButtons.Count; i++)
        {
            currentButtons[i].updateDisplay(isHeroModeUnlocked);
        }

        worldNameLabel.text = theWorld.localizedTitle();

        // Update star and hero star count
        int totalInWorld = theWorld.totalLevels();

        // The hero-star row appears only once every star in the world is earned; its total is one
        // hero star per level.
        heroStarProgressParent.SetActive(isHeroModeUnlocked);
        if (isHeroModeUnlocked)
        {
            int heroStarsAchieved = SingletonMono<HeroesJourneyController>.instance.heroStarsEarnedInWorld(theWorld);
            int heroStarPossible = totalInWorld;
            updateStarLabel(heroStarProgressLabel, heroStarsAchieved, heroStarPossible);
        }        

        int earned = SingletonMono<LevelController>.instance.starsEarnedInWorld(theWorld);
        // Possible stars are levels times the configured per-level maximum; a 15-level world with
        // a maximum of 3 reads x/45.
        int possible = totalInWorld * EnvironmentController.intForKey("max stars per level");
        updateStarLabel(starProgressLabel, earned, possible);
    }

    public Vector2 framePosition()
    {
        return frameRectTransform.position;
    }

    public void loadInButtons(TypedObjectPool<HeroesJourneyLevelButton> buttonPool)
    {
        if (!isShowing)
        {
            isShowing = true;
            // Buttons are added over several frames by a coroutine rather than all at once.
            StartCoroutine(spawnLoop(buttonPool));
        }
    }

    private IEnumerator spawnLoop(TypedObjectPool<HeroesJourneyLevelButton> buttonPool)
    {
        bool isHeroModeUnlocked = HeroesJourneyController.isHeroStarModeUnlocked(theWorld);
        
        int startLevel = theWorld.startLevel;
        int endLevel = theWorld.endLevel;

        int counter = 0;
        for (int levelNumber = startLevel; levelNumber <= endLevel; levelNumber++)
        {
            HeroesJourneyLevelButton nextButton = buttonPool.nextItem();
            nextButton.transform.SetParent(buttonParent);
            nextButton.transform.SetAsLastSibling();
            nextButton.configure(levelNumber, isHeroModeUnlocked);
            currentButtons.Add(nextButton);

            // Yields after the first button and then after every third; for a 10-level world the
            // yields come after buttons 1, 4, 7 and 10.
            if (counter % 3 == 0)
            {
                yield return null;
            }

            counter++;
        }
    }

    public void unloadButtons(TypedObjectPool<HeroesJourneyLevelButton> buttonPool)
    {
        if (isShowing)
        {
            // Stopping the coroutine first keeps a half-finished spawn from adding buttons after
            // they were returned.
            StopAllCoroutines();
            for (int i = 0; i < currentButtons.Count; i++)
            {
                buttonPool.returnToPool(currentButtons[i]);
            }
            currentButtons.Clear();
            isShowing = false;
        }
    }

    private void updateStarLabel (Text progressLabel, int starsEarned, int starTotal)
    {
        progressLabel.text = string.Format("{0}/{1}", starsEarned, starTotal);
    }
}

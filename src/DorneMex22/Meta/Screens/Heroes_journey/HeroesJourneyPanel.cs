/*
 * Builds the scrolling Heroes Journey list. On first entry it fills pooled world frames for each
 * world that lies fully inside the build's level range. As the list scrolls, it loads level
 * buttons into frames near the centre marker and returns the buttons of distant frames to a shared
 * button pool. Entry also resets the controller's play mode and claims the close button. The first
 * showing after a build forces a layout rebuild and scrolls to the top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class HeroesJourneyPanel : MonoBehaviour
{
    [Header("Content")]
    public HeroesJourneyWorldFrame worldFrameTemplate;
    public HeroesJourneyLevelButton levelButtonTemplate;
    public ScrollRect scrollRect;

    [Header("World Frame Culling")]
    public RectTransform centre;
    public float cullingDistance = 100f;

    /// <summary>
    /// Starts true so the first showing lands at the top; closing sets it again so the next visit
    /// does too.
    /// </summary>
    private bool scrollViewToTopOfList = true;
    private bool hasBootstrapped;
    private bool runWorldSectionRebuild;

    private int highestLevelInBuild;

    private TypedObjectPool<HeroesJourneyWorldFrame> worldSections;
    private TypedObjectPool<HeroesJourneyLevelButton> levelButtons;

    public void panelWillMoveIn()
    {
        bootstrap();
        for (int i = 0; i < worldSections.Count; i++)
        {
            worldSections[i].updateDisplay();
        }

        // Removing listeners first keeps repeated entries from stacking duplicate scroll handlers.
        scrollRect.onValueChanged.RemoveAllListeners();
        scrollRect.onValueChanged.AddListener(panelHasScrolled);

        // Returning to this list ends any journey play, so isPlayingFromHeroesJourney reports
        // false until a tile is pressed again.
        SingletonMono<HeroesJourneyController>.instance.stopPlayingFromHeroesJourney();

        SingletonMono<CloseButton>.instance.closeButtonHandler = closeButton;
    }

    public void panelDidMoveIn()
    {
        // Frames sized in bootstrap need an immediate layout pass once they are live, so this runs
        // once per build.
        if (runWorldSectionRebuild)
        {
            for (int i = 0; i < worldSections.Count; i++)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(worldSections[i].GetComponent<RectTransform>());
            }

            runWorldSectionRebuild = false;
        }               

        if (scrollViewToTopOfList)
        {
            // A normalized position of 1 is the top of a vertical ScrollRect.
            scrollRect.verticalNormalizedPosition = 1f;
            scrollViewToTopOfList = false;
        }
    }

    public void panelWillReShow()
    {
        SingletonMono<HeroesJourneyController>.instance.stopPlayingFromHeroesJourney();
        SingletonMono<CloseButton>.instance.closeButtonHandler = closeButton;
    }

    public void panelWillMoveOut()
    {
        SingletonMono<CloseButton>.instance.closeButtonHandler = null;
    }

    private void closeButton()
    {
        scrollViewToTopOfList = true;
        MenuController.clearToMain();
    }

    private void bootstrap()
    {
        if (!hasBootstrapped)
        {
            hasBootstrapped = true;

            List<string> allWorldIDs = SingletonMono<LevelController>.instance.allWorldIDs();
            highestLevelInBuild = SingletonMono<LevelController>.instance.highestAvailableLevel();

            if (worldSections == null)
            {
                worldSections = new TypedObjectPool<HeroesJourneyWorldFrame>(worldFrameTemplate, allWorldIDs.Count);
            }

            worldSections.reset();

            if (levelButtons == null)
            {
                // The button pool is created from the template with 30 as its size argument and is
                // shared by every frame.
                levelButtons = new TypedObjectPool<HeroesJourneyLevelButton>(levelButtonTemplate, 30);
            }

            levelButtons.reset();

            // setup the world frames
            for (int i = 0; i < allWorldIDs.Count; i++)
            {
                WorldMeta world = SingletonMono<LevelController>.instance.worldWithID(allWorldIDs[i]);
                // Only show worlds that we have levels in
                if (world.startLevel > highestLevelInBuild || world.endLevel > highestLevelInBuild)
                {
                    continue;
                }
                  
                HeroesJourneyWorldFrame worldSection = worldSections.nextItem();
                worldSection.transform.SetAsLastSibling();
                worldSection.bootstrap(world);
            }

            runWorldSectionRebuild = true;
            scrollViewToTopOfList = true;
        }
    }

    private void panelHasScrolled(Vector2 value)
    {
        // Update buttons

        float centrePositionY = centre.transform.position.y;
        for (int i = 0; i < worldSections.Count; i++)
        {                        
            float framePositionY = worldSections[i].framePosition().y;
            // Distance uses only the world-space y of the frame and the centre marker. A frame
            // more than cullingDistance away gives its buttons back, and a closer one loads them.
            float distance = Mathf.Abs(centrePositionY - framePositionY);
            if (distance > cullingDistance)
            {
                worldSections[i].unloadButtons(levelButtons);
            }
            else
            {
                worldSections[i].loadInButtons(levelButtons);
            }
        }        
    }
}

/*
 * One level tile in the Heroes Journey grid. configure stores the level number, labels and names
 * the object, toggles the doc-block marker, then calls updateDisplay. updateDisplay shows either
 * the per-level stars or a single hero star, never both. Pressing the tile switches the controller
 * into journey play and opens level detail.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class HeroesJourneyLevelButton : MonoBehaviour
{
    public GameObject docLevelIndicator;
    public Text levelNumberLabel;

    [Header("Stars")]
    public StarController heroStar;
    private int levelNumber = 1;
    public List<StarController> stars = new List<StarController>();

    public void configure(int levelNumber, bool isHeroModeUnlocked)
    {
        this.levelNumber = levelNumber;
        levelNumberLabel.text = levelNumber.ToString();
        name = string.Format("HeroesJourney-LevelButton-[{0}]", levelNumber);

        // The marker is optional, so a missing reference just skips the toggle.
        if (SingletonMono<LevelController>.instance.isDocBlockInLevel(levelNumber, null, SingletonMono<MapController>.instance.mapID()))
        {
            if (docLevelIndicator == null) { } else {
            docLevelIndicator.SetActive(true);}
        }
        else
        {
            if(docLevelIndicator == null) { }else {
            docLevelIndicator.SetActive(false);}
        }

        updateDisplay(isHeroModeUnlocked);        
    }

    public void updateDisplay(bool isHeroModeUnlocked)
    {
        // Star slot i shows star number i + 1, so slot 0 asks about the first star.
        for (int i = 0; i < stars.Count; i++)
        {
            stars[i].show(SingletonMono<LevelController>.instance.starForLevel(levelNumber, SingletonMono<MapController>.instance.mapID(), i + 1));
            stars[i].gameObject.SetActive(!isHeroModeUnlocked);
        }

        heroStar.gameObject.SetActive(isHeroModeUnlocked);
        if (isHeroModeUnlocked)
        {
            heroStar.show(SingletonMono<HeroesJourneyController>.instance.hasHeroStarForLevel(levelNumber));
        }

        // Each refresh claims the shared close button, so whichever tile refreshed last owns it;
        // its handler returns to the main menu.
        SingletonMono<CloseButton>.instance.closeButtonHandler = closeButton;
    }

    public void levelButtonWasPressed()
    {
        // The handler is cleared before play mode is set, so the close button does not jump to
        // main while level detail is open.
        SingletonMono<CloseButton>.instance.closeButtonHandler = null;

        SingletonMono<HeroesJourneyController>.instance.startPlayingLevelFromHeroesJourney(levelNumber);

        LevelDetailPanel.showLevelDetail(levelNumber, string.Empty, SingletonMono<MapController>.instance.mapID());
        SoundController.playSoundEvent("UI_Button_Press_MapLevel");
    }

    private void closeButton()
    {
        SingletonMono<CloseButton>.instance.closeButtonHandler = null;
        MenuController.clearToMain();
    }
}

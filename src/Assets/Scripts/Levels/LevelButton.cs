using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

/// <summary>
/// Level buttons are simple. 
/// Level button controller will tell you what level number the button is,
/// Level button works out what the icon should be + level number
/// Level button would display what
/// </summary>
public sealed class LevelButton : MonoBehaviour
{
    /// <summary>
    /// Reference to the #skull icon that will show up on hard levels with skull enabled
    /// </summary>
    public GameObject hardLevelIndicator;

    /// <summary>
    /// Reference to the #Doc Brickenstein Icon for doc levels
    /// </summary>
    public GameObject docLevelIndicator;

    /// <summary>
    /// Label that shows the number of the level
    /// </summary>
    public Text levelNumberLabel;

    public Text levelNumberLabelLocked;

    /// <summary>
    /// Reference to the button that should be visible when a level is unlocked
    /// </summary>
    public Button theButton;

    /// <summary>
    /// Button that should be visible when a level is locked
    /// </summary>
    public GameObject levelButtonDisabled;

    /// <summary>
    /// The level number, used to generate the star hits
    /// </summary>
    public int levelNumber = 1;

    /// <summary>
    /// Star sprite controllers
    /// </summary>
    public System.Collections.Generic.List<StarController> stars = new System.Collections.Generic.List<StarController>();

    /// <summary>
    /// Keep a copy of this level button's world to check against and hide/show certain fields
    /// </summary>
    /// <value>The world.</value>
    public WorldMeta world { get; private set; }

    /// <summary>
    /// This method, when called should update the display of the button, showing the correct number
    /// on the levelNumberLabel. Then check with the LevelController if the level is unlocked. The game should
    /// update the level controller as the user's save data loads up. 
    /// </summary>
    public void updateDisplay()
    {
        // World is looked up only on the first call and then kept; setLevelNumber does not clear
        // it, so it stays tied to the level number in place at that first call.
        if (world == null)
        {
            world = SingletonMono<LevelController>.instance.worldForLevelNumber(levelNumber);
        }

        if (theButton == null)
        {
            theButton = GetComponent<Button>();
        }

        if (SingletonMono<LevelController>.instance.levelIsUnlocked(levelNumber, SingletonMono<MapController>.instance.mapID()))
        {
            this.showUnlockedLevel();
            this.showLevelNumber(true);
        }
        else
        {
            this.showLockedLevel();
            this.showLevelNumber(false);
        }

        // Both indicators are switched off before either is decided, so a button refreshed after a
        // state change never keeps an old icon.
        if (hardLevelIndicator != null)
        {
            hardLevelIndicator.SetActive(false);
        }
        if(docLevelIndicator != null)
        {
            docLevelIndicator.SetActive(false);
        }

        // The doc icon wins: the skull is considered only when the level has no doc block.
        if (docLevelIndicator != null && SingletonMono<LevelController>.instance.isDocBlockInLevel(levelNumber, null, SingletonMono<MapController>.instance.mapID()))
        {
            docLevelIndicator.SetActive(true);
        }
        else
        {
            // No revision is passed, so with compound IDs on, level 12 gives "12" on the main map
            // and the map ID plus "_12" elsewhere; with them off it is just "12".
            string lid = LevelMeta.compoundLevelID(levelNumber, null, SingletonMono<MapController>.instance.mapID());
            if (hardLevelIndicator != null && SingletonMono<LevelController>.instance.isLevelHard(lid) && SingletonMono<LevelController>.instance.enableSkullIconsOnHardLevels)
            {
                hardLevelIndicator.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Shows or hides the level number indicator
    /// </summary>
    /// <param name="isUnlocked"><c>true</c>, if level number was shown, <c>false</c> otherwise.</param>
    private void showLevelNumber(bool isUnlocked)
    {
        this.levelNumberLabel.gameObject.SetActive(isUnlocked);
        this.levelNumberLabelLocked.gameObject.SetActive(!isUnlocked);
    }

    public void levelButtonWasPressed()
    {
        MapPanel.levelButtonWasPressed(levelNumber);
        SoundController.playSoundEvent("UI_Button_Press_MapLevel");
    }

    /// <summary>
    /// Called when the level is unlocked
    /// Show the unlocked level button, hide the locked level button
    /// Show the correct number of stars that the level has been cleared with
    /// </summary>
    public void showUnlockedLevel()
    {
        if (theButton == null)
        {
            theButton = GetComponent<Button>();
        }

        this.theButton.gameObject.SetActive(true);
        this.levelButtonDisabled.SetActive(false);

        for (int index = 0; index < stars.Count; index++)
        {
            // starForLevel numbers stars from 1, so list slot 0 asks about star 1.
            this.stars[index].show(SingletonMono<LevelController>.instance.starForLevel(levelNumber, SingletonMono<MapController>.instance.mapID(), index + 1));
        }
    }

    /// <summary>
    /// Called when the level is locked
    /// Hide the unlocked level button, show the locked level button,
    /// Hide the star icons
    /// </summary>
    public void showLockedLevel()
    {
        if (theButton == null)
        {
            theButton = GetComponent<Button>();
        }

        this.theButton.gameObject.SetActive(false);
        this.levelButtonDisabled.SetActive(true);
        setStarCount(0);
    }

    private void disableStars()
    {
        for (int index = 0; index < this.stars.Count; index++)
        {
            this.stars[index].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// theButton must already be assigned here; unlike the show methods, this does not fall back to
    /// GetComponent.
    /// </summary>
    public void setLevelNumber(int newLevelNumber)
    {
        this.levelNumber = newLevelNumber;
        this.levelNumberLabel.text = newLevelNumber.ToString();
        
        // Level 7 names both this object and the button "LevelButton-[7]".
        this.name = "LevelButton-[" + newLevelNumber + "]";
        this.levelNumberLabelLocked.text = levelNumberLabel.text;
        this.theButton.name = this.name;
    }

    public void setStarCount(int count)
    {
        for (int index = 0; index < stars.Count; index++)
        {
            // With three stars and a count of 2, the first two show and the third is hidden; 0
            // hides them all.
            stars[index].show(index < count);
        }
    }
}

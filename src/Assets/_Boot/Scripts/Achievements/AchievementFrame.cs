/*
 * Shows one achievement in a UI frame: title, flavor, icon, count against goal, a fill bar and a
 * reward icon. A collect button replaces the count only while the achievement is complete but not
 * collected, and a ready animation plays in that state. Pressing collect hands the handler to the
 * controller. If the chain names a next link, the frame is then rebound to it, so one frame walks
 * along a chain.
 */
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

// ----------------------------------------------
// AchievementFrame
// This frame is an immutable element of achievement
// detail display.
// ----------------------------------------------

public sealed class AchievementFrame : MonoBehaviour
{
  private const int SiblingIndexOffset = 3;
  
  [Header("UI Elements")]
  public SVGImage achievementIcon;
  public Text title;
  public Text description;
  public Text countLabel;
  public LocalizedUIDynamicText ofTotalLabel;

  [Header("Reward Icons")]
  public SVGImage bombRewardIcon;
  public SVGImage canOfBallsRewardIcon;
  public SVGImage coinRewardIcon;
  public SVGImage freezesRewardIcon;
  public SVGImage malletRewardIcon;
  public SVGImage mysteryIcon;
  public SVGImage shufflerIcon;

  [Header("UI Element Parents")]
  public GameObject countParent;
  public GameObject collectButtonParent;
  public SimpleAnimator readyAnimation;

  [Header("Fill bar")]
  public Image fillBar;
  public Image fillBarChild;

  private AchievementHandler myAchievement;

  public bool isAchievement(string achievementID)
  {
    if (myAchievement == null)
    {
      return false;
    }
    
    // Compares IDs ignoring case; false when no achievement is bound yet.
    return string.Equals(achievementID, myAchievement.info.achievementID, System.StringComparison.OrdinalIgnoreCase);
  }

  public void setAchievement(AchievementHandler theAchievement)
  {
    myAchievement = theAchievement;
    // The frame and its collect button are named after the achievement ID, which makes them
    // findable by name in the hierarchy.
    gameObject.name = theAchievement.info.achievementID;
    nameCollectButton();
    
    title.text = myAchievement.localizedTitle();
    description.text = myAchievement.localizedFlavor();

    // Set Image
    SVGAsset iconAsset = SvgLibrary.svgWithName(myAchievement.info.iconName);
    achievementIcon.vectorGraphics = iconAsset;

    // Set reward icon
    string reward = myAchievement.reward();
    processAward(reward);

    // Set count labels
    int count = myAchievement.count();
    int goalCount = myAchievement.goalCount();
    countLabel.text = count.ToString();
    // The goal fills the first replacement slot of the "of total" label; the other two are left
    // empty.
    ofTotalLabel.updateReplacements(goalCount.ToString(), string.Empty, string.Empty);

    // Hide and Show Buttons appropriately;
    updateButton();
    
    // The fraction is clamped to 0..1: 3 of 10 gives 0.3, and 12 of 10 gives 1.
    float fillAlpha = Mathf.Clamp01((float)count / (float)goalCount);
    updateFill(fillAlpha);

    if (isReadyToCollect())
    {
      readyAnimation.playForward();
    }
    else
    {
      readyAnimation.stopAndMoveToFront();
    }
  }

  private void updateButton()
  {
    // if the achievementIsOver
    if (myAchievement.isCompleteAndCollected())
    {
      collectButtonParent.SetActive(false);
      countParent.SetActive(true);
    }
    // if achievement is complete, but not yet collected
    else if (myAchievement.isComplete())
    {
      collectButtonParent.SetActive(true);
      countParent.SetActive(false);
    }
    else
    {
      collectButtonParent.SetActive(false);
      countParent.SetActive(true);
    }
  }

  public bool isReadyToCollect()
  {
    return myAchievement != null && myAchievement.needsToBeCollected();
  }

  public void nameCollectButton()
  {
    // Searches inactive children too, since the button's parent may be hidden at this point.
    collectButtonParent.GetComponentInChildren<Button>(true).name = "collect_" + myAchievement.info.achievementID;
  }

  public void collectButtonWasPressed()
  {
    // Check if chained achievements, and replace current visuals
    AchievementHandler nextHandler = myAchievement.nextAchievementInChain();
    
    // Process and update display
    AchievementController.processCompletedAchievement(myAchievement);

    if (nextHandler != null)
    {
      setAchievement(nextHandler);
    }
  }

  public void processAward(string raw)
  {
    // A reward needs at least one ':' to be shown; otherwise the icons are left as they are.
    string[] components = raw.Split(':');
    if (components.Length < 2)
    {
      // Reward string is not valid
      return;
    }

    // Chosen by the first letter; 'c' followed by 'a' selects can of balls, any other 'c' selects
    // coins. Every branch ends up activating the mystery icon, and an unknown letter changes
    // nothing.
    switch(raw[0])
    {
      case 'b':
        showBombs();
        break;
      case 'c':
        if (raw[1] == 'a')
        {
          showCanOfBalls();
        }
        else
        {
          showCoins();          
        }

        break;
      case 'f':
        showFreezes();
        break;
      case 'm':
        showMallets();
        break;
      case 's':
        showShufflers();
        break;
    }    
  }

  private void activateTheOne(SVGImage theOne)
  {
    // Exactly the given icon stays active; passing null hides all seven.
    bombRewardIcon.gameObject.SetActive(theOne == bombRewardIcon);
    canOfBallsRewardIcon.gameObject.SetActive(theOne == canOfBallsRewardIcon);
    coinRewardIcon.gameObject.SetActive(theOne == coinRewardIcon);
    freezesRewardIcon.gameObject.SetActive(theOne == freezesRewardIcon);
    malletRewardIcon.gameObject.SetActive(theOne == malletRewardIcon);
    mysteryIcon.gameObject.SetActive(theOne == mysteryIcon);
    shufflerIcon.gameObject.SetActive(theOne == shufflerIcon);
  }

  private void updateFill(float alpha)
  {
    // The bar and its child always get the same fill.
    fillBar.fillAmount = alpha;
    fillBarChild.fillAmount = alpha;
  }

  #region Specific Reward Icon Behaviour

  private void showBombs()
  {
    activateTheOne(mysteryIcon);
  }

  private void showCanOfBalls()
  {
    activateTheOne(mysteryIcon);
  }

  private void showCoins()
  {
    activateTheOne(mysteryIcon);
  }

  private void showFreezes()
  {
    activateTheOne(mysteryIcon);
  }

  private void showMallets()
  {
    activateTheOne(mysteryIcon);
  }

  private void showShufflers()
  {
    activateTheOne(mysteryIcon);
  }
  #endregion
}

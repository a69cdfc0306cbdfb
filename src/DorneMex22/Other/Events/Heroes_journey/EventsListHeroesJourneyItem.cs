/*
 * Event-list entry for Heroes Journey. Each time it is enabled it shows earned stars out of three
 * per available level. It shows hero stars out of one per level only when at least one hero star
 * exists. Its button opens the journey panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventsListHeroesJourneyItem : MonoBehaviour
{
    public Text totalStarsCountLabel;
    public GameObject totalHeroStarsParent;
    public Text totalHeroStarsCountLabel;

    private void OnEnable()
    {
        updateStarCountLabels();
    }

    private void updateStarCountLabels()
    {
        int highestLevel = SingletonMono<LevelController>.instance.highestAvailableLevel();
        int totalNormalStarCount = SingletonMono<LevelController>.instance.totalStarsEarned();
        // Three stars per level is fixed here; with 120 levels the label reads x / 360.
        int totalPossibleStars = highestLevel * 3;
        updateLabel(totalNormalStarCount, totalPossibleStars, totalStarsCountLabel);

        int totalHeroStars = SingletonMono<HeroesJourneyController>.instance.totalHeroStarCount();
        // With zero hero stars the whole hero row stays hidden rather than showing 0 / n.
        if (totalHeroStars > 0)
        {
            totalHeroStarsParent.SetActive(true);
            int possibleHeroStars = highestLevel;
            updateLabel(totalHeroStars, possibleHeroStars, totalHeroStarsCountLabel);
        }
        else
        {
            totalHeroStarsParent.SetActive(false);
        }
    }

    private void updateLabel(int currentCount, int totalCount, Text label)
    {
        label.text = string.Format("{0} / {1}", currentCount, totalCount);
    }

    public void heroesJourneyEventButtonWasPressed()
    {
        SingletonMono<MenuController>.instance.showPanel("HeroesJourneyPanel");
    }
}

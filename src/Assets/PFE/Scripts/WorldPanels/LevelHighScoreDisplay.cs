/*
 * Shows a level's saved score with thousands separators and three stars. Each star switches
 * between its inactive and active object by comparing the score with the level's threshold for
 * that star. When the score is zero or less, the whole display is hidden and the stars are left as
 * they were.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelHighScoreDisplay : MonoBehaviour
{
    public Text scoreText;
    [Header("Inactive Stars")]
    public GameObject star1Inactive;
    public GameObject star2Inactive;
    public GameObject star3Inactive;
    [Header("Active Stars")]
    public GameObject star1Active;
    public GameObject star2Active;
    public GameObject star3Active;

    private int currentLevelScore;
    private LevelMeta theLevel;

    public void UpdateDisplayForLevel(LevelMeta theLevel)
    {
        this.theLevel = theLevel;
        this.currentLevelScore = LevelController.instance.scoreForLevel(theLevel);

        if (currentLevelScore > 0)
        {
            // "N0" groups thousands with no decimals, so 12345 shows as "12,345" in an English
            // culture.
            var score = currentLevelScore.ToString("N0");
            scoreText.text = score;

            UpdateStar(1, star1Inactive, star1Active);
            UpdateStar(2, star2Inactive, star2Active);
            UpdateStar(3, star3Inactive, star3Active);

            this.gameObject.SetActive(true);
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    private void UpdateStar(int starNumber, GameObject starInactive, GameObject starActive)
    {
        var scoreNeeded = theLevel.scoreNeededForStar(starNumber);
        // For example, score 12,000 with star 2 needing 10,000 lights star 2; exactly reaching the
        // threshold also counts.
        var turnOn = currentLevelScore >= scoreNeeded;

        starInactive.SetActive(!turnOn);
        starActive.SetActive(turnOn);
    }
}

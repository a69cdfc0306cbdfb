/*
 * Fills one leaderboard row from a score entry and loads the player's avatar asynchronously.
 * shownUserId remembers which player the row currently shows. An avatar that arrives after the row
 * was reused for another entry, or emptied, is therefore dropped instead of shown.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class GameSparksScoreDisplay : MonoBehaviour
{
    public Text rankLabel;
    public Text nameLabel;
    public Text scoreLabel;
    public RawImage avatarImage;
    public GameObject isMeHighlight;

    private string shownUserId;

    public void ShowDisplay(GameSparksScoreEntry entry)
    {
        // A null entry hides the whole row rather than blanking it.
        if (entry == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        if (rankLabel != null)
        {
            // Ranks of zero or below show "-".
            rankLabel.text = entry.Rank > 0 ? entry.Rank.ToString() : "-";
        }

        if (nameLabel != null)
        {
            // The anonymous name, when set, takes the place of the user name.
            nameLabel.text = string.IsNullOrEmpty(entry.AnonymousName) ? entry.UserName : entry.AnonymousName;
        }

        if (scoreLabel != null)
        {
            scoreLabel.text = entry.Score.ToString();
        }

        if (isMeHighlight != null)
        {
            isMeHighlight.SetActive(entry.IsMe);
        }

        shownUserId = entry.UserId;
        if (avatarImage == null)
        {
            return;
        }

        // The previous avatar is cleared at once, so a reused row never shows the old player's
        // picture while the new one loads.
        avatarImage.texture = null;
        if (string.IsNullOrEmpty(entry.UserId))
        {
            return;
        }

        string userId = entry.UserId;
        GameSparksController.GetPlayerAvatarTexture(userId, entry.ExternalIds, (Texture2D avatar) =>
        {
            // this == null is Unity's test for a row destroyed before the download ended. The
            // userId test drops callbacks for an entry no longer shown.
            if (this == null || avatarImage == null || shownUserId != userId)
            {
                return;
            }

            avatarImage.texture = avatar;
        });
    }

    public void ShowEmptyDisplay()
    {
        // Cleared so that any avatar still loading for the last entry is discarded. The object's
        // active state is left as it was.
        shownUserId = null;

        if (rankLabel != null)
        {
            rankLabel.text = "-";
        }

        if (nameLabel != null)
        {
            nameLabel.text = string.Empty;
        }

        if (scoreLabel != null)
        {
            scoreLabel.text = string.Empty;
        }

        if (isMeHighlight != null)
        {
            isMeHighlight.SetActive(false);
        }

        if (avatarImage != null)
        {
            avatarImage.texture = null;
        }
    }
}

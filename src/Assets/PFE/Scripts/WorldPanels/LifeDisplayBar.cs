/*
 * Draws the player's lives as a row of hearts plus a number, or as a full row with the
 * infinite-lives marker. It can also animate the loss of a heart. updateLivesDisplay stores the
 * count it drew in livesShown. animateHeartLoss compares that with the current lives to tell
 * whether a heart was lost.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public sealed class LifeDisplayBar : MonoBehaviour
{
    public List<GameObject> fullHearts = new List<GameObject>();
    public List<SimpleAnimator> heartLossAnimations = new List<SimpleAnimator>();
    public Text livesLabel;
    public GameObject infiniteLivesParent;

    private int livesShown;

    public void updateLivesDisplay(int extraLives)
    {
        LifeController lifeController = SingletonMono<LifeController>.instance;
        if (lifeController == null)
        {
            return;
        }

        StopAllCoroutines();

        bool infinite = lifeController.hasInfiniteLives();
        int maxLives = lifeController.maxLives;
        // Infinite lives fill every heart; otherwise lives plus extraLives are clamped to
        // 0..maxLives, so 4 lives with 2 extra and a maximum of 5 shows 5.
        livesShown = infinite ? maxLives : Mathf.Clamp(lifeController.livesLeft + extraLives, 0, maxLives);

        showHearts(livesShown);

        if (infiniteLivesParent != null)
        {
            infiniteLivesParent.SetActive(infinite);
        }

        if (livesLabel != null)
        {
            livesLabel.text = livesShown.ToString();
        }
    }

    public void animateHeartLoss(float delay)
    {
        LifeController lifeController = SingletonMono<LifeController>.instance;
        if (lifeController == null || lifeController.hasInfiniteLives())
        {
            return;
        }

        int livesAfterLoss = lifeController.livesLeft;
        // There is nothing to animate unless the bar still shows more lives than remain.
        if (livesShown <= livesAfterLoss)
        {
            return;
        }

        AnimationHelper.playAfterDelay(this, delay, () =>
        {
            // With 3 hearts shown and 2 lives left, animation 2 (the third heart) plays; if that
            // animation is missing, the bar just redraws.
            SimpleAnimator heartLoss = livesAfterLoss < heartLossAnimations.Count ? heartLossAnimations[livesAfterLoss] : null;
            if (heartLoss == null)
            {
                updateLivesDisplay(0);
                return;
            }

            heartLoss.restartAnimation(true, () =>
            {
                updateLivesDisplay(0);
            });
        });
    }

    private void showHearts(int count)
    {
        for (int i = 0; i < fullHearts.Count; i++)
        {
            if (fullHearts[i] != null)
            {
                fullHearts[i].SetActive(i < count);
            }
        }
    }
}

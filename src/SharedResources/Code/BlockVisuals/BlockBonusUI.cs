/*
 * Shows a pooled bonus label that appears at a random tilt, plays its animation and then hides
 * itself. It then returns to one of two pools, chosen by isSmallBonusUI. It listens for
 * "LevelDidReset" from Awake until it is destroyed, so a label still on screen during a reset is
 * hidden and pooled at once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public sealed class BlockBonusUI : MonoBehaviour
{
	public Text amountLabel;
    public SimpleAnimator animator;
    public bool isSmallBonusUI = false;
    public float randomZExtent = 15;
	
	void Awake()
	{	
		NotificationServer.instance.addObserver(gameObject, "LevelDidReset", LevelDidReset);
	}

	void OnDestroy()
	{
        NotificationServer.instance.removeObserver(gameObject, "LevelDidReset");
    }

	public void show(string name, string multiplier)
	{
        gameObject.SetActive(true);

        Vector3 euler = Vector3.zero;
        // With randomZExtent of 15, the tilt falls between -15 and 15 degrees.
        euler.z = UnityEngine.Random.Range(-randomZExtent, randomZExtent);
        transform.localEulerAngles = euler;

        amountLabel.text = multiplier.ToLower();

        animator.moveToFront();
        // The completion callback hides the label and hands it back to its pool.
        animator.restartAnimation(true, animationFinished);
	}

    private void animationFinished()
    {
        gameObject.SetActive(false);
        if (isSmallBonusUI)
        {
            BlockNumberParent.returnSmallBlockBonusUIToPool(this);
        }
        else
        {
            BlockNumberParent.returnBlockBonusUIToPool(this);
        }
    }

    private void LevelDidReset()
    {
        // Only a visible label is hidden and pooled here.
        if (gameObject.activeSelf)
        {
            animationFinished();
        }
    }
}

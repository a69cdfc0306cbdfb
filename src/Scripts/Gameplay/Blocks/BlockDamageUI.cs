/*
 * Shows a floating damage number for a block. show activates it, moves the label to a random x
 * within ±randomXExtent, sets the digits and restarts the animation. The animation's finish
 * callback deactivates it and returns it to the BlockNumberParent damage pool.
 */
using UnityEngine;
using System;

public sealed class BlockDamageUI : MonoBehaviour
{
    public SVGDigitDisplay damageLabel;
    public SimpleAnimator animator;
    public float randomXExtent = 50.0f;


    void Awake()
    {
        NotificationServer.instance.addObserver(gameObject, "LevelDidReset", LevelDidReset);
    }


    void OnDestroy()
    {
        NotificationServer.instance.removeObserver(gameObject, "LevelDidReset");
    }


    public void show(int damage)
    {
        gameObject.SetActive(true);

        var newPosition = damageLabel.transform.localPosition;
        newPosition.x = UnityEngine.Random.Range(-randomXExtent, randomXExtent);
        damageLabel.transform.localPosition = newPosition;

        damageLabel.setNumber(damage);
        animator.moveToFront();
        animator.restartAnimation(true, animationFinished);
    }


    void animationFinished()
    {
        gameObject.SetActive(false);
        BlockNumberParent.returnBlockDamageUIToPool(this);
    }


    void LevelDidReset()
    {
        // On a level reset, a number still showing is finished early so it goes back to the pool.
        if (gameObject.activeSelf)
            animationFinished();
    }
}

/*
 * Drives an entrance animation from panel lifecycle calls: it is reset to the front before moving
 * in, played forward once in, and restarted on exit.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class NewCharacterInfoPanel : MonoBehaviour
{
    public SimpleAnimator moveInAnimation;

    public void panelWillMoveIn()
    {
        moveInAnimation.moveToFront();
    }

    public void panelDidMoveIn()
    {
        moveInAnimation.goForward(null);
    }

    public void panelWillMoveOut()
    {
        moveInAnimation.restartAnimation(false, null);
    }
}

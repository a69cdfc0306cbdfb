/*
 * Offers to continue a level for a coin cost. The cost arrives as the panel context, and pressing
 * continue spends the coins and resumes play. If the player cannot pay, the mini shop opens and
 * the purchase is retried when this panel is shown again. While the panel is up, the shared close
 * button routes to cancel, which reports the level as not continued.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class ContinuePanel : MonoBehaviour
{
    public ObjectiveDisplay objectiveDisplay;
    public Text continueCostText;

    int continueCost;
    System.Action returnFromShopAction;

    public static void showContinuePanel(int continueCost)
    {
        MenuController.showUI("ContinuePanel", continueCost);
    }


    public void setPanelContext(object context)
    {
        if (context == null)
        {
            // With no context, a cost left from an earlier showing is kept; only a cost of zero or
            // less falls back to 100.
            if (continueCost <= 0)
            {
                MDebug.LogError("[ContinuePanel] ContinuePanel was called without passing a continue cost as the context. Failing back to charging 100 coins.");
                continueCost = 100;
            }
        }
        else
        {
            continueCost = (int)context;
        }
        continueCostText.text = continueCost.ToString();
    }

    public void panelWillMoveIn()
    {
        CloseButton.instance.closeButtonHandler = cancelWasPressed;

        returnFromShopAction = null;

        objectiveDisplay.updateDisplay();
        objectiveDisplay.forceFillBarToFillAmount();
    }

    public void panelWillReShow()
    {
        CloseButton.instance.closeButtonHandler = cancelWasPressed;

        if (returnFromShopAction != null)
        {
            returnFromShopAction();
        }
    }

    public void panelWillMoveOut()
    {
        CloseButton.instance.closeButtonHandler = null;

        returnFromShopAction = null;
    }

    public void cancelWasPressed()
    {
        PlaytimeOverseer.instance.levelWasNotContinued();
    }

    public void continueWasPressed()
    {
        bool didBuyContinue = tryBuyContinue();
        if (!didBuyContinue)
        {
            MiniShopPanel.showMiniShop();
            // Stored rather than run now: panelWillReShow runs it when the menu returns here from
            // the shop, and panelWillMoveIn and panelWillMoveOut both clear it.
            returnFromShopAction = () =>
            {
                tryBuyContinue();
            };
        }
    }

    bool tryBuyContinue()
    {
        if (PlaytimeOverseer.instance.useCoins(continueCost))
        {
            // The close handler is cleared before this panel is popped, so it no longer routes to
            // cancelWasPressed once the continue is paid for.
            CloseButton.instance.closeButtonHandler = null;
            MenuController.popUI();
            PlaytimeOverseer.instance.continueGame();

            return true;
        }

        return false;
    }
}

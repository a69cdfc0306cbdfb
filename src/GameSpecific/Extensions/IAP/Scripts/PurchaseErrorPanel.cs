/*
 * Shows the purchase-error panel through MenuController and passes the optional callback as its
 * context. The callback runs once, after the panel has fully moved out, and is cleared before it
 * is called. The first tap of each showing pops the panel; later taps are ignored until it moves
 * in again.
 */
using UnityEngine;

public sealed class PurchaseErrorPanel : MonoBehaviour
{
    private System.Action completion;
    private bool debounce;

    public static void showErrorPanel(System.Action completion = null)
    {
        MenuController.showUI("PurchaseError", completion);
    }

    public void setPanelContext(System.Object context)
    {
        completion = context as System.Action;
    }

    public void panelWillMoveIn()
    {
        debounce = false;
    }

    public void panelDidMoveOut()
    {
        System.Action done = completion;
        completion = null;
        if (done != null)
        {
            done();
        }
    }

    public void panelDidTap()
    {
        if (debounce)
        {
            return;
        }
        debounce = true;

        MDebug.LogBlue("[PurchaseErrorPanel] Panel did tap");
        MenuController.popUI();
    }
}

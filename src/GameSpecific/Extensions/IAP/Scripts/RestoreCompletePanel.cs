/*
 * Shows the restore-complete panel and hands it a callback through MenuController's panel context.
 * When the panel finishes moving out, the callback is taken, cleared and called, so it runs once.
 * Taps pop the panel once per showing, because the debounce resets only when it moves in.
 */
using UnityEngine;

public sealed class RestoreCompletePanel : MonoBehaviour
{
    private System.Action completion;
    private bool debounce;

    public static void showRestoreCompletePanel(System.Action completion)
    {
        MenuController.showUI("RestoreCompletePanel", completion);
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

        MDebug.LogBlue("[RestoreCompletePanel] Panel did tap");
        MenuController.popUI();
    }
}

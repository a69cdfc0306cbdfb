/*
 * Shows the AdSkippedError panel through MenuController with a completion action as its context.
 * The first tap pops the panel and later taps are ignored until a new context arrives; the
 * completion runs once the panel has moved out and is then cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class AdSkippedErrorPanel : MonoBehaviour
{
	private System.Action completion;
    private bool debounce;

    public static void showAdSkippedError(System.Action completion)
    {
        MenuController.showUI("AdSkippedError", completion);
    }

    public void setPanelContext(System.Object context)
	{
		this.completion = context as System.Action;
        debounce = false;
	}

    public void panelDidMoveOut()
	{
		if (completion != null)
		{
			completion();
		}
		this.completion = null;
	}

	public void panelDidTap()
    {
        if (debounce)
        {
            return;
        }
        debounce = true;

        MDebug.LogBlue("[AdSkippedErrorPanel] Panel did tap");
        MenuController.popUI();
	}

}

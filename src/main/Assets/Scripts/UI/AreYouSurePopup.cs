/*
 * Shows a confirmation popup with localized text and optional yes and no actions. showAreYouSure
 * packs the content key, up to three replacement strings and both actions into a dictionary sent
 * as the panel context, and setPanelContext unpacks it into the localized label and the stored
 * actions. Each button pops the popup before running its action, and the back button behaves as
 * No.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public sealed class AreYouSurePopup : MonoBehaviour
{
    public LocalizedUIDynamicText content;
    private System.Action yesAction;
    private System.Action noAction;

    public static void showAreYouSure(string contentKey, string replacement1 = null, string replacement2 = null, string replacement3 = null, System.Action yesAction = null, System.Action noAction = null)
    {
        Dictionary<string, System.Object> d = new Dictionary<string, System.Object>();
        d["contentkey"] = contentKey;
        // Only non-null replacements are stored; setPanelContext leaves the missing ones null.
        if (replacement1 != null)
        {
            d["replacement1"] = replacement1;
        }
        if (replacement2 != null)
        {
            d["replacement2"] = replacement2;
        }
        if (replacement3 != null)
        {
            d["replacement3"] = replacement3;
        }
        // Both action keys are written even when null, so setPanelContext can index them without a
        // key check.
        d["yes"] = yesAction;
        d["no"] = noAction;

        MenuController.showUI("AreYouSure", d);
    }

    public void setPanelContext(System.Object theContext)
    {
        Dictionary<string, System.Object> contextDict = theContext as Dictionary<string, System.Object>;
        string rep1 = null, rep2 = null, rep3 = null;
        if (contextDict.ContainsKey("replacement1"))
        {
            rep1 = contextDict["replacement1"] as string;
        }

        if (contextDict.ContainsKey("replacement2"))
        {
            rep2 = contextDict["replacement2"] as string;
        }

        if (contextDict.ContainsKey("replacement3"))
        {
            rep3 = contextDict["replacement3"] as string;
        }

        content.key = (contextDict["contentkey"] as string);
        content.updateReplacements(rep1, rep2, rep3);
        yesAction = contextDict["yes"] as System.Action;
        noAction = contextDict["no"] as System.Action;
    }

	public void yesButtonWasPressed()
	{
        MenuController.popUI();
		if (yesAction != null)
        {
			yesAction();
        }
    }
    
    public void noButtonWasPressed()
    {
        MenuController.popUI();
        if (noAction != null)
        {
            noAction();
        }
    }

    /// <summary>
    /// Always reports the back press as handled.
    /// </summary>
    public bool handleBackButton()
    {
        noButtonWasPressed();
        return true;
    }
}

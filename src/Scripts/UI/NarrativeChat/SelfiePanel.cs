/*
 * Shows a titled selfie image through MenuController and runs the caller's callback once the panel
 * has moved out. showSelfiePanel packs the title, image and callback into a dictionary context
 * that setPanelContext unpacks, and panelDidMoveOut consumes the callback.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public sealed class SelfiePanel : MonoBehaviour
{
    public Text titleLabel;

    public SVGImage selfieImage;

    private Action completion;

    public static void showSelfiePanel(string title, SVGAsset selfie, Action completion)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["title"] = title;
        dict["selfie"] = selfie;
        dict["completion"] = completion;
        MenuController.showUI("SelfiePanel", dict);
    }

    public void setPanelContext(object context)
    {
        Dictionary<string, object> dict = context as Dictionary<string, object>;
        if (dict == null)
        {
            return;
        }
        completion = dict["completion"] as Action;
        if (titleLabel != null)
        {
            titleLabel.text = dict["title"] as string;
        }
        if (selfieImage != null)
        {
            selfieImage.vectorGraphics = dict["selfie"] as SVGAsset;
        }
    }

    public void panelWillMoveIn()
    {
        CloseButton.show(true);
    }

    public void panelDidMoveOut()
    {
        // The field is cleared before the call, so the callback runs at most once for each
        // setPanelContext, even if the panel moves out again.
        Action done = completion;
        completion = null;
        if (done != null)
        {
            done();
        }
    }
}

/*
 * Full-screen panel that dims the game and highlights one thing in one of four modes. Tutorial
 * mode shows an info bubble with a cutout frame around a playfield block. continueFrame shows a
 * cutout frame around a Transform with a tap-to-continue label. continueRaise clones a UI element
 * under copyParent at the element's position, and arrowRaise does the same and adds a pointing
 * arrow. The static entry points pack their arguments into a string-keyed dictionary and open the
 * panel through MenuController; setPanelContext unpacks it, and panelWillMoveIn sets visibility
 * and background alpha for the mode. From panelDidMoveIn until panelWillMoveOut, Update re-runs
 * the layout every frame so the highlight follows its target; panelDidMoveOut runs the completion
 * once and destroys the clone.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public sealed class PlayfieldHighlightPanel : MonoBehaviour
{
    [Header("UI Elements")]
    public RectTransform cutoutFrame;
    public Text informationLabel;
    public GameObject tutesBubble;
    public GameObject bottomClickToContinue;
    public RectTransform anywhereContinue;
    public RectTransform anywhereButton;
    public Text anywhereLabel;
    public SVGImage background;
    public RectTransform anywhereArrow;
    [Header("Repositioning Aids")]
    public RectTransform anchorA;
    public RectTransform anchorB;
    [Header("Copy to highlight")]
    public RectTransform copyParent;
    /// <summary>
    /// Clone of element, created on the first raise call and then reused and repositioned on every
    /// frame while the panel shows.
    /// </summary>
    GameObject theCopy;
    [Header("Background Appearance")]
    public float tutorialBackgroundAlpha = 0.92f;
    public float continueBackgroundAlpha = 0.8f;
    
    AnimatedTutorialEvent tutorial;
    Action completion;
    Transform target;
    /// <summary>
    /// x and y shift the frame centre away from the target, and width and height set the frame size
    /// around it.
    /// </summary>
    Rect highlightSize;
    HighlightInfoPlacement highlightPlacement;
    RectTransform element;
    RectTransform copyElement;
    HighlightMode mode;
    /// <summary>
    /// Gates per-frame layout in Update; it is true only between panelDidMoveIn and
    /// panelWillMoveOut.
    /// </summary>
    bool doUpdateFrame;
    PanelUIButtonTwiddler buttonTwiddler;

    public static void clearIfActive()
    {
        // Looks the panel up by the same name the show methods use, so calling this when nothing
        // is showing does nothing.
        if (isCurrentlyActive())
        {
            SingletonMono<MenuController>.instance.hidePanel("PlayfieldHighlightPanel");
        }
    }

    public static bool isCurrentlyActive()
    {
        return MenuController.panelIsShowing("PlayfieldHighlightPanel");
    }

    /// <summary>
    /// Tutorial mode passes no target, size, content or placement; setPanelContext reads only the
    /// "tutorial" key in this mode.
    /// </summary>
    public static void ShowHighlight (AnimatedTutorialEvent tutorial, Action completion)
    {
        Dictionary<string, object> dict = new Dictionary<string, object> ();
        dict["tutorial"] = tutorial;
        dict["completion"] = completion;
        dict["map"] = false;
        dict["mode"] = HighlightMode.tutorial;
        MenuController.showUI("PlayfieldHighlightPanel", dict);
    }

    public static void showHighlight(Transform target, Rect size, string content, HighlightInfoPlacement placement, Action completion)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["target"] = target;
        dict["size"] = size;
        dict["completion"] = completion;
        dict["content"] = content;
        dict["placement"] = placement;
        dict["map"] = false;
        dict["mode"] = HighlightMode.continueFrame;
        MenuController.showUI("PlayfieldHighlightPanel", dict);
    }

    /// <summary>
    /// Identical to showHighlight except "map" is true, which swaps the game buttons and camera for
    /// the map ones behind the panel.
    /// </summary>
    public static void showMapHighlight(Transform target, Rect size, string content, HighlightInfoPlacement placement, Action completion)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["target"] = target;
        dict["size"] = size;
        dict["completion"] = completion;
        dict["content"] = content;
        dict["placement"] = placement;
        dict["map"] = true;
        dict["mode"] = HighlightMode.continueFrame;
        MenuController.showUI("PlayfieldHighlightPanel", dict);
    }

    public static void highlightElement(RectTransform element, string content, HighlightInfoPlacement placement, bool isMap = false, Action completion = null)
    {
        // With no element there is nothing to raise, so this logs and runs completion at once
        // without opening the panel, letting the caller's flow continue.
        if (element == null)
        {
            MDebug.LogError($"[PlayfieldHighlightPanel] highlightElement() was called with a null element. Content when this happened was meant to be: '{content}'");
            completion?.Invoke();
            return;
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["element"] = element;
        dict["completion"] = completion;
        dict["content"] = content;
        dict["placement"] = placement;
        dict["map"] = isMap;
        dict["mode"] = HighlightMode.continueRaise;
        MenuController.showUI("PlayfieldHighlightPanel", dict);
    }

    /// <summary>
    /// Same as highlightElement, but arrowRaise mode adds a rotated arrow and hides the tap button.
    /// </summary>
    public static void highlightElementWithArrow(RectTransform element, string content, HighlightInfoPlacement placement, bool isMap = false, Action completion = null)
    {
        if (element == null)
        {
            MDebug.LogError($"[PlayfieldHighlightPanel] highlightElementWithArrow() was called with a null element. Content when this happened was meant to be: '{content}'");
            completion?.Invoke();
            return;
        }
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict["element"] = element;
        dict["completion"] = completion;
        dict["content"] = content;
        dict["placement"] = placement;
        dict["map"] = isMap;
        dict["mode"] = HighlightMode.arrowRaise;
        MenuController.showUI("PlayfieldHighlightPanel", dict);
    }

    public static void hidePanel()
    {
        MenuController.hideUI("PlayfieldHighlightPanel");
    }

    // panel lifecycle

    public void setPanelContext(object context)
    {
        // Every show method supplies "completion", "mode" and "map"; the other keys are read only
        // for the modes that set them.
        Dictionary<string, object> dict = context as Dictionary<string, object>;
        completion = dict["completion"] as Action;
        mode = (HighlightMode)dict["mode"];
        // Cleared up front so only the two raise modes below leave an element set.
        element = null;
        
        // Runs for every mode, before any mode-specific fields are read.
        showMapInBackground((bool)dict["map"]);

        if (mode == HighlightMode.tutorial)
        {
            tutorial = dict["tutorial"] as AnimatedTutorialEvent;
        }
        else
        {
            tutorial = null;
            if (mode == HighlightMode.continueFrame)
            {
                target = dict["target"] as Transform;
                highlightSize = (Rect)dict["size"];
                anywhereLabel.text = dict["content"] as string;
                highlightPlacement = (HighlightInfoPlacement)dict["placement"];
            }
            else if (mode == HighlightMode.continueRaise)
            {
                anywhereLabel.text = dict["content"] as string;
                highlightPlacement = (HighlightInfoPlacement)dict["placement"];
                element = dict["element"] as RectTransform;
            }
            else if (mode == HighlightMode.arrowRaise)
            {
                anywhereLabel.text = dict["content"] as string;
                highlightPlacement = (HighlightInfoPlacement)dict["placement"];
                element = dict["element"] as RectTransform;
            }
        }
    }

    public void forceLabelChange(string newContent)
    {
        // Lets a caller replace the label text while the panel is already showing.
        anywhereLabel.text = newContent;
    }

    public void panelWillMoveIn()
    {
        Color c;
        // cutoutFrame is not toggled in tutorial mode; UpdateCutoutFrame activates it only when
        // the tutorial names a block.
        if (mode == HighlightMode.tutorial)
        {
            // information bubble
            informationLabel.text = LocalizationController.stringForKey(tutorial.infoLocKey);
            tutesBubble.SetActive(true);
            bottomClickToContinue.SetActive(true);
            anywhereContinue.gameObject.SetActive(false);
            c = background.color;
            c.a = tutorialBackgroundAlpha;
            background.color = c;
            anywhereArrow.gameObject.SetActive(false);
            anywhereButton.gameObject.SetActive(false);
            copyParent.gameObject.SetActive(false);
            // Lays out once before the move-in animation so the frame is placed when the panel
            // appears; Update takes over after panelDidMoveIn.
            updateFrame();
        }
        else
        {
            // anywhere button
            tutesBubble.SetActive(false);
            bottomClickToContinue.SetActive(false);
            c = background.color;
            c.a = continueBackgroundAlpha;
            background.color = c;

            if (mode == HighlightMode.continueFrame)
            {
                // continueFrame leaves cutoutFrame to updateTargetFrame, which sizes and activates
                // it.
                copyParent.gameObject.SetActive(false);
                anywhereContinue.gameObject.SetActive(true);
                anywhereArrow.gameObject.SetActive(false);
                anywhereButton.gameObject.SetActive(true);
            }

            if (mode == HighlightMode.continueRaise)
            {
                copyParent.gameObject.SetActive(true);
                // The raise modes hide the cutout; the clone under copyParent is the highlight
                // instead.
                cutoutFrame.gameObject.SetActive(false);
                anywhereContinue.gameObject.SetActive(true);
                anywhereArrow.gameObject.SetActive(false);
                anywhereButton.gameObject.SetActive(true);
            }
            
            if (mode == HighlightMode.arrowRaise)
            {
                copyParent.gameObject.SetActive(true);
                cutoutFrame.gameObject.SetActive(false);
                anywhereContinue.gameObject.SetActive(true);
                anywhereArrow.gameObject.SetActive(true);
                // Arrow mode keeps the label but hides the tap button.
                anywhereButton.gameObject.SetActive(false);
            }
            
            updateFrame();
        }
    }

    /// <summary>
    /// showMap true shows the map camera, navigation bars and backdrops; false shows the game
    /// camera, pause, score, bottom game buttons and depth meter. The twiddler is looked up once
    /// and cached, and without one nothing changes.
    /// </summary>
    void showMapInBackground(bool showMap)
    {
        if (buttonTwiddler == null)
        {
            buttonTwiddler = GetComponent<PanelUIButtonTwiddler>();
        }
        if (buttonTwiddler != null)
        {
            buttonTwiddler.showPause = !showMap;
            buttonTwiddler.showScore = !showMap;
            buttonTwiddler.showBottomGameButtons = !showMap;
            buttonTwiddler.showDepthMeter = !showMap;
            buttonTwiddler.showGameCamera = !showMap;
            buttonTwiddler.showBottomNavButtons = showMap;
            buttonTwiddler.showTopNavButtons = showMap;
            buttonTwiddler.showTopBarBackdrop = showMap;
            buttonTwiddler.showBottomBarMapBackdrop = showMap;
            buttonTwiddler.showMapCamera = showMap;
        }
    }

    void updateFrame()
    {
        // A tutorial with no block to highlight gets no frame update.
        if (mode == HighlightMode.tutorial && tutorial.blockToHighlight != null)
        {
            UpdateCutoutFrame();
        }
        else if (mode == HighlightMode.continueRaise)
        {
            raiseElement();
        }
        else if (mode == HighlightMode.continueFrame)
        {
            updateTargetFrame();
        }
        else if (mode == HighlightMode.arrowRaise)
        {
            raiseElementWithArrow();
        }
    }

    public void panelDidMoveIn()
    {
        SoundController.playSoundEvent("UI_PlayfieldHighlightShow");
        doUpdateFrame = true;
    }

    public void continueButtonWasTapped()
    {
        hidePanel();
    }

    public void panelWillMoveOut()
    {
        doUpdateFrame = false;
        // Removes the clones under copyParent as the panel starts to leave, after stopping
        // per-frame layout so the clone is not moved again.
        copyParent.transform.DestroyChildren();
    }
    
    public void panelDidMoveOut()
    {
        // Runs only once the panel has fully left, and is cleared so it fires once per showing.
        completion?.Invoke();
        completion = null;
        element = null;
        if (theCopy != null)
        {
            Destroy(theCopy);
            theCopy = null;
            copyElement = null;
        }
    }

    void Update()
    {
        if (doUpdateFrame)
        {
            updateFrame();
        }
    }
    
    void UpdateCutoutFrame()
    {
        Vector3 frameTrackingPos = SingletonMono<MenuController>.instance.uiPositionForWorldPosition(tutorial.blockToHighlight.transform.position);
        // When false, the frame's x is pinned to 0 and only its y follows the block.
        if (tutorial.frameLocksToBlockXPosition)
        {
            cutoutFrame.position = frameTrackingPos;
        }
        else
        {
            Vector3 newFramePos = cutoutFrame.position;
            newFramePos.x = 0;
            newFramePos.y = frameTrackingPos.y;
            cutoutFrame.position = newFramePos;
        }

        BlockLayout temp = tutorial.blockToHighlight.layout;
        // The frame spans frameSizeColumns columns on each side of the block and frameSizeRows
        // rows above and below it. For example, a block at column 3, row 5 with sizes 1 and 2 puts
        // the anchors at cells (2, 7) and (4, 3).
        int oneLeft = tutorial.frameSizeColumns;
        int fromTopRow = tutorial.frameSizeRows;
        int fromBottomRow = tutorial.frameSizeRows;
        Vector3 anchorAPos = SingletonMono<PlaytimeOverseer>.instance.positionForBlock(temp.liveColumn - oneLeft, temp.rowInPlayfield + fromTopRow);
        Vector3 anchorBPos = SingletonMono<PlaytimeOverseer>.instance.positionForBlock(temp.liveColumn + oneLeft, temp.rowInPlayfield - fromBottomRow);
        
        anchorA.position = SingletonMono<MenuController>.instance.uiPositionForWorldPosition(anchorAPos);
        anchorB.position = SingletonMono<MenuController>.instance.uiPositionForWorldPosition(anchorBPos);

        // Reads anchoredPosition after setting world positions so width and height come out in the
        // anchors' local UI units, the units sizeDelta uses.
        Vector2 aPos = anchorA.anchoredPosition;
        Vector2 bPos = anchorB.anchoredPosition;

        // Abs keeps the size positive whichever anchor ends up left or higher.
        var width = Mathf.Abs(aPos.x - bPos.x);
        var height = Mathf.Abs(aPos.y - bPos.y);

        cutoutFrame.sizeDelta = new Vector2(width, height);

        cutoutFrame.gameObject.SetActive(true);
    }

    void updateTargetFrame()
    {
        // The target may be a UI element with a RectTransform or a world object that needs
        // converting into UI space.
        RectTransform rectTransformTarget = target.gameObject.GetComponent<RectTransform>();

        Vector3 pos = Vector3.zero;
        if (rectTransformTarget == null)
        {
            // For a world target, highlightSize.x and y are added after conversion, in UI units,
            // while the width and height corners are offset in world units before conversion.
            pos = SingletonMono<MenuController>.instance.uiPositionForWorldPosition(target.position) + new Vector3(highlightSize.x, highlightSize.y, 0);

            Vector3 posa = target.position - new Vector3(highlightSize.width / 2, highlightSize.height / 2, 0);
            Vector3 posb = target.position + new Vector3(highlightSize.width / 2, highlightSize.height / 2, 0);

            anchorA.position = SingletonMono<MenuController>.instance.uiPositionForWorldPosition(posa);
            anchorB.position = SingletonMono<MenuController>.instance.uiPositionForWorldPosition(posb);
        }
        else
        {
            // For a UI target, every offset is applied directly in the RectTransform's world
            // space.
            pos = rectTransformTarget.position + new Vector3(highlightSize.x, highlightSize.y, 0);

            Vector3 posA = rectTransformTarget.position - new Vector3(highlightSize.width / 2, highlightSize.height / 2, 0);
            Vector3 posB = rectTransformTarget.position + new Vector3(highlightSize.width / 2, highlightSize.height / 2, 0);

            anchorA.position = posA;
            anchorB.position = posB;
        }
        cutoutFrame.position = pos;

        Vector2 aPos = anchorA.anchoredPosition;
        Vector2 bPos = anchorB.anchoredPosition;

        var width = Mathf.Abs(aPos.x - bPos.x);
        var height = Mathf.Abs(aPos.y - bPos.y);
        
        cutoutFrame.sizeDelta = new Vector2(width, height);
        cutoutFrame.gameObject.SetActive(true);
        
        // The label is placed 0.65 of its own height past the frame edge. With bPos.y = 200 and a
        // label 100 tall, "above" puts it at y = 265.
        if (highlightPlacement == HighlightInfoPlacement.above)
        {
            anywhereContinue.localPosition = new Vector3(0, bPos.y + anywhereContinue.rect.height * 0.65f, 0);
        }
        else if (highlightPlacement == HighlightInfoPlacement.below)
        {
            anywhereContinue.localPosition = new Vector3(0, aPos.y - anywhereContinue.rect.height * 0.65f, 0);
        }
        else if (highlightPlacement == HighlightInfoPlacement.right)
        {
            // Left and right placements keep the label level with the frame's centre and offset it
            // by 0.6 of its own width.
            anywhereContinue.localPosition = new Vector3(bPos.x + anywhereContinue.rect.width * 0.6f, cutoutFrame.localPosition.y, 0);
        }
        else if (highlightPlacement == HighlightInfoPlacement.left)
        {
            anywhereContinue.localPosition = new Vector3(aPos.x - anywhereContinue.rect.width * 0.6f, cutoutFrame.localPosition.y, 0);
        }
    }

    /// <summary>
    /// Makes the clone once, keeping world position, then on every frame moves it to the element's
    /// position and copies sizeDelta so it follows layout changes. SendMessage lets the clone
    /// adjust its own look, and it does not fail when nothing receives the message.
    /// </summary>
    void raiseElement()
    {
        if (element == null)
        {
            MDebug.LogError($"[PlayfieldHighlightPanel] raiseElement() was called while element was null. Content when this happened was meant to be: '{anywhereLabel?.text}'");
            return;
        }
        
        if (theCopy == null)
        {
            theCopy = Instantiate(element.gameObject, copyParent, true);
        }
        theCopy.transform.position = element.position;
        if (copyElement == null)
        {
            copyElement = theCopy.GetComponent<RectTransform>();
        }
        if (copyElement != null)
        {
            copyElement.sizeDelta = element.sizeDelta;
        }
        theCopy.SendMessage("updateDisplayForHighlight", SendMessageOptions.DontRequireReceiver);

        Rect elementRect = element.rect;

        Vector2 localPoint;
        // The null camera converts the element's position to a screen point and then into
        // copyParent's local space, so the label is placed in the clone's frame.
        Vector2 point = RectTransformUtility.WorldToScreenPoint(null, element.position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(copyParent, point, null, out localPoint);

        if (highlightPlacement == HighlightInfoPlacement.above)
        {
            // The offset is 0.6 of the label height plus half the element height. An element 80
            // tall and a label 100 tall at localPoint.y = 0 put the label at y = 100.
            anywhereContinue.localPosition = new Vector3(0, localPoint.y + anywhereContinue.rect.height * 0.6f + elementRect.height / 2, 0);
        }
        else if (highlightPlacement == HighlightInfoPlacement.below)
        {
            anywhereContinue.localPosition = new Vector3(0, localPoint.y - anywhereContinue.rect.height * 0.6f - elementRect.height / 2, 0);
        }
        else if (highlightPlacement == HighlightInfoPlacement.right)
        {
            anywhereContinue.localPosition = new Vector3(localPoint.x + anywhereContinue.rect.width * 0.6f, localPoint.y, 0);
        }
        else if (highlightPlacement == HighlightInfoPlacement.left)
        {
            anywhereContinue.localPosition = new Vector3(localPoint.x - anywhereContinue.rect.width * 0.6f, localPoint.y, 0);
        }
    }

    /// <summary>
    /// Like raiseElement, but this does not copy sizeDelta to the clone. It rotates the arrow to
    /// face the element: 0 degrees for above, 180 for below and 90 for left. There is no right
    /// branch, so with right placement neither the label nor the arrow is moved.
    /// </summary>
    void raiseElementWithArrow()
    {
        if (element == null)
        {
            MDebug.LogError($"[PlayfieldHighlightPanel] raiseElementWithArrow() was called while element was null. Content when this happened was meant to be: '{anywhereLabel?.text}'");
            return;
        }
        
        if (theCopy == null)
        {
            theCopy = Instantiate(element.gameObject, copyParent, true);
        }
        theCopy.transform.position = element.position;
        theCopy.SendMessage("updateDisplayForHighlight", SendMessageOptions.DontRequireReceiver);

        Vector2 localPoint;
        Vector2 point = RectTransformUtility.WorldToScreenPoint(null, element.position);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(copyParent, point, null, out localPoint);

        if (highlightPlacement == HighlightInfoPlacement.above)
        {
            anywhereContinue.localPosition = new Vector3(0, localPoint.y + anywhereContinue.rect.height * 1.1f, 0);
            anywhereArrow.localEulerAngles = new Vector3(0, 0, 0);
            // The arrow sits 1.1 of its own height above the element's centre; the label sits 1.1
            // of its own height above that centre.
            anywhereArrow.localPosition = new Vector3(localPoint.x, localPoint.y + anywhereArrow.rect.height * 1.1f, 0);
        }
        else if (highlightPlacement == HighlightInfoPlacement.below)
        {
            // The label drops past the arrow's full height as well as 1.1 of its own height,
            // keeping it clear of the arrow.
            anywhereContinue.localPosition = new Vector3(0, localPoint.y - anywhereArrow.rect.height - anywhereContinue.rect.height * 1.1f, 0);
            anywhereArrow.localEulerAngles = new Vector3(0, 0, 180);
            anywhereArrow.localPosition = new Vector3(localPoint.x, localPoint.y - anywhereArrow.rect.height * 1.1f, 0);
        }
        else if (highlightPlacement == HighlightInfoPlacement.left)
        {
            anywhereContinue.localPosition = new Vector3(0, localPoint.y - anywhereContinue.rect.height, 0);
            anywhereArrow.localEulerAngles = new Vector3(0, 0, 90);
            // The arrow sits at the element's left edge, half its own width plus half the
            // element's width from centre; the label sits its own height below the centre.
            anywhereArrow.localPosition = new Vector3(localPoint.x - anywhereArrow.rect.width / 2 - element.rect.width / 2, localPoint.y, 0);
        }
    }
}

/*
 * Turns touch, mouse, gamepad and Apple TV remote input into aiming and throwing for the ball
 * launcher, passing each pointer drag to either a forward or a reverse drag control. Pointer
 * events go through beginDragAtPosition, dragAtPosition and dragDidEnd. Controller input is polled
 * in Update, which starts a drag at the launcher and steers the angle directly. enableDragInput
 * must switch input on before any of these act, and other code can register functions that veto
 * enabling. The dragEnded flag, the current and previous angle pair and the looping aiming sound
 * are shared by all these paths.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Profiling;
using UnityEngine.EventSystems;
using InControl;

public sealed class DragInput : SingletonMono<DragInput>, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    public const string controlStyleSaveKey = "fwdctr";
    
    #region editor variables
    public ForwardDragControl forwardControl;
    public ReverseDragControl reverseControl;
    public float aimingSoundFadeThreshold = 1f;
    public float aimingSoundFadeInTime = 0.1f;
    public float aimingSoundFadeOutTime = 0.5f;
    #endregion

    #region private variables
    private bool allowInputChange = true;
    private bool doLookForInput = false;
    private BallLauncher ballLauncher;
    private Vector3 ballScreenPosition;
    private float angleFromZeroCurrent;
    /// <summary>
    /// NegativeInfinity means no sample yet after a drag begins; dragAtPosition replaces it with
    /// the first computed angle, so the first sample never counts as movement.
    /// </summary>
    private float angleFromZeroPrevious = float.NegativeInfinity;
    private Vector2 lastAppleTvRemoteInput;
    /// <summary>
    /// Time.time at which a drag control last reported the drag stopping on its own; dragDidEnd
    /// compares against it for the late-throw grace period.
    /// </summary>
    private float dragEndedTime;
    /// <summary>
    /// Frame of the last angle change. Update lets angleFromZeroPrevious catch up only on frames
    /// with no new angle, so the difference shrinks to zero once input stops.
    /// </summary>
    private int lastAngleUpdateFrame = -1;
    private bool usingControllerLastFrame = false;
    private AudioSourceController aimingSound;
    private SVGImporter.SVGImage svgCollector;
    private bool useForwardControl = false;
    private bool dragEnded = true;
    /// <summary>
    /// Veto callbacks checked in order when enabling; the first one returning true cancels the
    /// enable. The 8 is only the initial capacity.
    /// </summary>
    private List<Func<bool>> stopDragEnableFunctions = new List<Func<bool>>(8);
    #endregion

    #region public static functions

    /// <summary>
    /// The player's saved choice, which defaults to the environment setting, is used only when
    /// style changing is enabled; otherwise the environment default wins. The setter writes the
    /// saved choice even when it will be ignored.
    /// </summary>
    public static bool UseForwardControlStyle
    {
        get
        {
            bool useForwardControlStyle = EnvironmentController.boolForKey("default to forward aiming style");
            if (EnvironmentController.boolForKey("enable aiming style changing"))
            {
                return GameStateController.playerBoolForKey(controlStyleSaveKey, useForwardControlStyle);    
            }

            return useForwardControlStyle;
        }
        set { GameStateController.setPlayerBoolForKey(controlStyleSaveKey, value); }
    }

    public static bool isDragging => !instance.dragEnded;

    /// <summary>
    /// Reads only the environment default and ignores the player's saved choice, unlike
    /// UseForwardControlStyle.
    /// </summary>
    public static bool isForwardControl()
    {
        return EnvironmentController.boolForKey("default to forward aiming style");
    }
    #endregion

    #region monobehavior

    void Update()
    {
        if (doLookForInput == false)
        {
            return;
        }

        if (!Mathf.Approximately(angleFromZeroCurrent, angleFromZeroPrevious) && lastAngleUpdateFrame != Time.frameCount)
        {
            angleFromZeroPrevious = angleFromZeroCurrent;
            lastAngleUpdateFrame = Time.frameCount;
        }
        if (aimingSound != null)
        {
	        // Resting volume is 0.25 with bounce vision and 0 otherwise. The sound fades toward it
	        // when the drag has ended or the angle moved less than aimingSoundFadeThreshold, and
	        // toward VolumeAtFull while the aim is changing.
	        float normalVolume = PlaytimeOverseer.instance.hasBounceVision ? 0.25f : 0f;
			bool andNotChangingSignificantly = Mathf.Abs(angleFromZeroCurrent - angleFromZeroPrevious) < aimingSoundFadeThreshold;
			float current = aimingSound.mySource.volume;
            if (dragEnded || andNotChangingSignificantly)
            {
                if (!Mathf.Approximately(current,normalVolume))
                {
                    aimingSound.mySource.volume = Mathf.Lerp(aimingSound.VolumeAtFull, normalVolume, 1f - current + (Time.deltaTime * (1f / aimingSoundFadeOutTime)));
                }
            }
            else if( !dragEnded && !andNotChangingSignificantly)
            {
                if (!Mathf.Approximately(current, aimingSound.VolumeAtFull))
                {
                    aimingSound.mySource.volume = Mathf.Lerp(normalVolume, aimingSound.VolumeAtFull, current + (Time.deltaTime * (1f / aimingSoundFadeInTime)));

                }
            }
        }

        // Any last input type other than touch or mouse counts as a controller.
        bool usingController = ControllerSupportManager.instance.LastInputTypeIsTouchOrMouse == false;

        if (usingController)
        {
            //  if active input has started, start input in the middle
            if (!usingControllerLastFrame)
            {
                startControllerInput();
            }

            if (ControllerSupportManager.instance.IsActiveDeviceAppleTvRemote)
            {
                updateAppleTvRemoteInput();
            }
            else
            {
                float horzInput = ControllerSupportManager.instance.PlayerActions.Navigate.X;

                //  just a quick deadzone at 0.05 stick push
                if (Math.Abs(horzInput) >= 0.05f)
                {
                    //  also start a drag if controls are changed
                    if (dragEnded)
                    {
                        startControllerInput();	
                    }

                    // Stick push is scaled by frame time and negated, so a positive X push lowers
                    // the angle; for example, a full push of 1 at 0.016 s per frame changes the
                    // angle by -1.28.
                    updateControllerAngle(horzInput * Time.deltaTime * -80f);
                }
            }

            //  throwing ball
            if (ControllerSupportManager.instance.PlayerActions.Fire.WasPressed)
            {
                //	the default control is the forward drag control style
                dragDidEnd(true);
            }
        }

        // Switching back to touch or mouse drops any controller drag, so the next pointer down can
        // begin a fresh one.
        if (!usingController && usingControllerLastFrame)
        {
            dragEnded = true;
        }

        usingControllerLastFrame = usingController;
    }

    /// <summary>
    /// Treats the remote's first touch as a trackpad. Began starts a drag if needed and records an
    /// anchor. Moved converts horizontal travel at 0.04 per pixel and applies it only above 0.5,
    /// that is, beyond 12.5 pixels, then moves the anchor. Smaller moves accumulate because the
    /// anchor stays put, and leftward travel gives a positive delta.
    /// </summary>
    private void updateAppleTvRemoteInput()
    {
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                if (dragEnded)
                {
                    startControllerInput();	
                }
                lastAppleTvRemoteInput = touch.position;
            }
            else if (touch.phase == TouchPhase.Moved)
            {
                float horzDelta = (lastAppleTvRemoteInput.x - touch.position.x) * 0.04f;

                //	dead zone
                if (Mathf.Abs(horzDelta) > 0.5f)
                {
                    updateControllerAngle(horzDelta);
                    lastAppleTvRemoteInput = touch.position;
                }
            }
        }
    }

    /// <summary>
    /// Registers a veto for enableDragInput; null, duplicates and calls made before the singleton
    /// exists are ignored.
    /// </summary>
    public static void addStopDragEnableFunction(Func<bool> function)
    {
        if (function != null && instance != null && instance.stopDragEnableFunctions.Contains(function) == false)
        {
            instance.stopDragEnableFunctions.Add(function);
        }
    }

    public static void removeStopDragEnableFunction(Func<bool> function)
    {
        if (function != null && instance != null)
        {
            instance.stopDragEnableFunctions.Remove(function);
        }
    }

	public static void tryEnableDragInput(bool try_enable)
	{
        instance.enableDragInput(try_enable);
	}

	/// <summary>
	/// While false, enableDragInput ignores every request, which freezes the current enabled state.
	/// </summary>
	public static void overrideDragInputForTutorial(bool allowInput)
	{
		instance.allowInputChange = allowInput;
    }
    #endregion
    #region private functions
    
    private void enableDragInput(bool isEnabled)
    {
        if (allowInputChange == false)
        {
            return;
        }

        if (doLookForInput == isEnabled)
        {
            return;
        }

        MDebug.LogGreen("ENABLE DRAG INPUT " + isEnabled);

        if (isEnabled == true)
        {
            // Vetoes block only enabling; disabling always proceeds. A veto returns before any
            // state changes, so the bottom bar is left untouched.
            for (int i = 0, length = stopDragEnableFunctions.Count; i < length; i++)
            {
                if (stopDragEnableFunctions[i].Invoke())
                {
                    return;
                }
            }
        }

        doLookForInput = isEnabled;
        // The control style is sampled once per enable, so a style change takes effect on the next
        // enable.
        useForwardControl = UseForwardControlStyle;

	    // The SVG image's raycastTarget decides whether UI pointer events reach this component's
	    // handlers.
	    if (svgCollector == null) svgCollector = GetComponent<SVGImporter.SVGImage>();

        if (doLookForInput)
        {
            if (useForwardControl)
            {
                forwardControl.reset();
            }
            else
            {
                reverseControl.reset();
            }
            bool usingController = ControllerSupportManager.instance.LastInputTypeIsTouchOrMouse == false;
            if (usingController)
            {
                // A controller starts aiming from the launcher immediately, without waiting for a
                // press.
                startControllerInput();
            }

            usingControllerLastFrame = usingController;
            svgCollector.raycastTarget = true;
        }
        else
        {
            svgCollector.raycastTarget = false;

            if (aimingSound != null)
            {
                SoundController.stopLoopingEvent(aimingSound.CurrentKey);
                aimingSound = null;
            }

            dragEnded = true;
        }

        if (doLookForInput)
        {
            BottomBar.instance.moveGameButtonsIn();
        }
        else
        {
            BottomBar.instance.moveGameButtonsOut();
        }
    }

    public static bool isActiveAndWaitingForDragInput()
    {
        return instance.doLookForInput;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Both pointer down and begin drag route here; the dragEnded guard in beginDragAtPosition
        // turns the second call into a no-op.
        beginDragAtPosition(eventData.position);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        beginDragAtPosition(eventData.position);
    }

    public void OnDrag(PointerEventData eventData)
    {
        dragAtPosition(eventData.position);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        dragDidEnd();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragDidEnd();
    }

    /// <summary>
    /// Acts only while input is enabled and no drag is active. It resets the angle pair, hands the
    /// start point to the chosen control, starts the looping aim sound with a key chosen by bounce
    /// vision, and plays the aim animation.
    /// </summary>
    public void beginDragAtPosition(Vector3 position, bool forceForwardControl = false)
    {
        if (doLookForInput == false)
        {
            return;
        }

        if (dragEnded == false)
        {
            return;
        }

        dragEnded = false;
        angleFromZeroCurrent = 0;
        angleFromZeroPrevious = float.NegativeInfinity;
        lastAngleUpdateFrame = Time.frameCount;

        if (useForwardControl || forceForwardControl)
        {
            forwardControl.beginDragAtPosition(position);
        }
        else
        {
            reverseControl.beginDragAtPosition(position);
        }

        if (aimingSound == null)
        {
	        string key = "EVENT_Aiming_Normal";
	        if (PlaytimeOverseer.instance.hasBounceVision)
	        {
		        key = "EVENT_Aiming_BounceVision";
	        }
	        aimingSound = SoundController.playLoopingEvent(key, key);
        }

        PlaytimeOverseer.instance.aimAnimation();
    }

    /// <summary>
    /// The control reports whether the drag is still live. When that turns false mid-drag,
    /// dragEndedTime records the moment so dragDidEnd can still allow a throw shortly afterwards.
    /// </summary>
    public void dragAtPosition(Vector3 position, bool forceForwardControl = false)
    {
        if (doLookForInput == false)
        {
            return;
        }
        lastAngleUpdateFrame = Time.frameCount;
        //  helps check against repeat values
        if (float.IsNegativeInfinity(angleFromZeroPrevious) == false)
        {
            angleFromZeroPrevious = angleFromZeroCurrent;
        }

        bool dragging = false;
        if (useForwardControl || forceForwardControl)
        {
            dragging = forwardControl.dragAtPosition(position);
            angleFromZeroCurrent = forwardControl.angleFromZeroCurrent;
        }
        else
        {
            dragging = reverseControl.dragAtPosition(position);
            angleFromZeroCurrent = reverseControl.angleFromZeroCurrent;
        }

        if (dragging == false && dragEnded == false)
        {
            dragEndedTime = Time.time;
        }

        dragEnded = dragging == false;

        //  writes value back in
        if (float.IsNegativeInfinity(angleFromZeroPrevious))
        {
            angleFromZeroPrevious = angleFromZeroCurrent;
        }
    }

    public void dragDidEnd(bool forceForwardControl = false)
    {
        if (doLookForInput == false)
        {
            return;
        }

        if (aimingSound != null)
        {
            SoundController.stopLoopingEvent(aimingSound.CurrentKey);
            aimingSound = null;
        }

        // Grace period: if the control ended the drag no more than the configured number of
        // seconds ago, the drag is revived so the release still throws. For example, with 0.3
        // configured and the drag ended 0.2 s earlier, dragEnded turns false, the control receives
        // true and the notification is posted.
        if (dragEnded && Time.time - dragEndedTime <= EnvironmentController.floatForKey("time past max angle to still throw"))
        {
            dragEnded = false;
        }

        if (useForwardControl || forceForwardControl)
        {
            // The control is always told whether to throw, but the PlayerDragDidEnd notification
            // follows only a live drag.
            forwardControl.dragDidEnd(dragEnded == false);
        }
        else
        {
            reverseControl.dragDidEnd(dragEnded == false);
        }

        if (dragEnded == true)
        {
            return;
        }

        dragEnded = true;
        NotificationServer.instance.postNotification("PlayerDragDidEnd");
    }

    /// <summary>
    /// Finds the launcher on first use, then begins a forced forward-style drag 10 pixels above the
    /// launcher's screen position, which gives controller aiming a fixed origin.
    /// </summary>
    private void startControllerInput()
    {
        if (ballLauncher == null)
        {
            ballLauncher = FindObjectOfType<BallLauncher>();
        }

        ballScreenPosition = GameCamera.worldToScreenPoint(ballLauncher.transform.position);
        beginDragAtPosition(new Vector2(ballScreenPosition.x, ballScreenPosition.y + 10), true);
    }

    /// <summary>
    /// Controller aiming bypasses the drag controls: it accumulates the angle and pushes it
    /// straight to the launcher. ballLauncher is set by startControllerInput, which runs before any
    /// call here.
    /// </summary>
    private void updateControllerAngle(float updateAmount)
    {
        angleFromZeroPrevious = angleFromZeroCurrent;

        angleFromZeroCurrent += updateAmount;

        ballLauncher.setArrowLaunchAngle(angleFromZeroCurrent);
        lastAngleUpdateFrame = Time.frameCount;
    }

    #endregion
}

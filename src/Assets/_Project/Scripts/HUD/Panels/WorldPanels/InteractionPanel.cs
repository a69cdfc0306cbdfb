/*
 * Runs the targeting step of a powerup on the playfield. showInteractionPanel looks up the powerup
 * and passes it, a first-time flag and two callbacks to MenuController, and setPanelContext reads
 * them back to set the icon, instructions, close button and raycast target. A click, or Fire on a
 * controller, is circle-cast against raycastMask in world space, and the first BlockLayout on the
 * hit object or its parents goes to interactionAction; a true result ends interaction. With
 * controller input, a reticle moves over the block grid by stick steps or by swipes on an Apple TV
 * remote. Back and the close button run interactionCanceled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using InControl;
using SVGImporter;

public sealed class InteractionPanel : MonoBehaviour, IPointerClickHandler
{
    
    [Header("Panel components")]
    public Graphic interactionGraphicForRaycasts = null;
    public SVGImage powerupIcon = null;
    public Text useInstructionsText = null;
    public LayerMask raycastMask;
    public GameObject closeButton = null;

    [Header("Controller")]
    public GameObject controllerTargetReticlePrefab = null;
    

    private PowerupMeta thePowerup = null;
    private Func<BlockLayout, bool> interactionAction = null;
    private Action interactionCanceled = null;
    /// <summary>
    /// Starts true so panelWillMoveOut does nothing before the first move-in and runs once per
    /// showing; while true, showControllerTarget keeps the reticle hidden.
    /// </summary>
    private bool panelIsMovingOut = true;
    /// <summary>
    /// Set on panelDidMoveIn and cleared after a successful interaction; Update and
    /// interactionAtPoint do nothing while it is false.
    /// </summary>
    private bool oneShot = false;    // makes sure we can only call the interactionAction *ONCE*

    private GameObject controllerTargetReticleInstance = null;
    /// <summary>
    /// Reticle cell: x is a column offset from the center, from -half to +half the column count,
    /// and y is a row counted down from zeroPosition, from 0 to rowsInPlayfield.
    /// </summary>
    private Vector2i controllerTargetPosition = Vector2i.zero;
    /// <summary>
    /// Screen position where the current remote swipe began, with the reticle cell at that moment
    /// stored beside it, so each move is measured from the start of the swipe.
    /// </summary>
    private Vector2 appleTvRemoteStartInput = Vector2.zero;
    private Vector2i appleTvRemoteStartPosition = Vector2i.zero;
    private float lastControllerMoveTime = 0.0f;
    /// <summary>
    /// Read from the InControl input module's analogMoveThreshold when the reticle is first
    /// created.
    /// </summary>
    private float controllerDeadzone = 0.0f;
    public float delayBetweenControllerMoves = 0.15f;



    public static void showInteractionPanel(string powerupId, bool isFirstTimeShowing, Func<BlockLayout, bool> interactionAction, Action interactionCanceled)
    {
        PowerupMeta thePowerup = SingletonMono<PowerupController>.instance.getPowerup(powerupId, false);
        // An unknown powerup shows nothing and runs neither callback.
        if (thePowerup == null) { return; }

        Dictionary<string, object> contextSetup = new Dictionary<string, object>();
        contextSetup["powerup"] = thePowerup;
        contextSetup["isFirstTimeShowing"] = isFirstTimeShowing;
        contextSetup["interactionAction"] = interactionAction;
        contextSetup["interactionCanceled"] = interactionCanceled;

        MenuController.showUI("InteractionPanel", contextSetup);
    }

    public void setPanelContext(object context)
    {
        Dictionary<string, object> contextSetup = context as Dictionary<string, object>;
        if (contextSetup == null)
        {
            MDebug.LogError("[InteractionPanel] InteractionPanel was shown without a valid context passed in. How did this happen? Maybe the panel was being reshown or something? Check the GIF");
            return;
        }

        thePowerup = contextSetup["powerup"] as PowerupMeta;
        interactionAction = contextSetup["interactionAction"] as Func<BlockLayout, bool>;
        interactionCanceled = contextSetup["interactionCanceled"] as Action;

        // Set the raycastTarget based off having an interactionAction or not
        interactionGraphicForRaycasts.raycastTarget = (interactionAction != null);

        powerupIcon.vectorGraphics = thePowerup.useInstructionsSvg;

        useInstructionsText.text = LocalizationController.stringForKey(thePowerup.useInstructionsLocId);

        // The unboxing cast needs a bool; on a first-time showing the close button is hidden.
        bool isFirstTimeShowing = (bool)contextSetup["isFirstTimeShowing"];
        closeButton.SetActive(!isFirstTimeShowing);
    }



    public void panelWillMoveIn()
    {
        panelIsMovingOut = false;

        // Disable bottom buttons because we use raycast for interactions and the bottom buttons mess with that
        BottomBar.enableBottomButtons(false);
    }

    public void panelDidMoveIn()
    {
        
        oneShot = true;

        // The reticle appears at once when the last input was not touch or mouse.
        if (SingletonMono<ControllerSupportManager>.instance.LastInputTypeIsTouchOrMouse == false)
        {
            showControllerTarget();
        }
    }

    public void panelWillMoveOut()
    {
        // Guards against running twice and turns the bottom buttons back on once.
        if (panelIsMovingOut == true) { return; }
        panelIsMovingOut = true;

        BottomBar.enableBottomButtons(true);

        if (controllerTargetReticleInstance != null && controllerTargetReticleInstance.activeSelf == true)
        {
            controllerTargetReticleInstance.SetActive(false);
        }
    }

    private void Update()
    {
        if (oneShot == false) { return; }

        // Nothing, including the Fire check, runs within delayBetweenControllerMoves of the last
        // stick move; only updateControllerInput sets that time, so remote swipes are not delayed.
        if (Time.time - lastControllerMoveTime < delayBetweenControllerMoves) { return; }

        bool isControllerControl = (SingletonMono<ControllerSupportManager>.instance.LastInputTypeIsTouchOrMouse == false);
        if (isControllerControl == true)
        {
            // Brings the reticle back if input switched from touch to a controller while the panel
            // is up.
            if (controllerTargetReticleInstance == null || controllerTargetReticleInstance.activeSelf == false)
            {
                showControllerTarget();
            }

            if (SingletonMono<ControllerSupportManager>.instance.IsActiveDeviceAppleTvRemote == true)
            {
                updateAppleTvRemoteInput();
            }
            else
            {
                updateControllerInput();
            }

            if (SingletonMono<ControllerSupportManager>.instance.PlayerActions.Fire.WasPressed == true)
            {
                MDebug.LogError("FIX ME!!!! CONTROLLER NEEDS A FIXIN!");
                // Converts the reticle's world position to screen space so it takes the same path
                // as a click.
                interactionAtPoint(GameCamera.worldToScreenPoint(controllerTargetReticleInstance.transform.position));
            }
        }
        
    }
    private void updateAppleTvRemoteInput()
    {
        if (Input.touchCount > 0)
        {
            Touch aTouch = Input.GetTouch(0);
            if (aTouch.phase == TouchPhase.Began)
            {
                appleTvRemoteStartInput = aTouch.position;
                appleTvRemoteStartPosition = new Vector2i(controllerTargetPosition.x, controllerTargetPosition.y);
            }
            else if (aTouch.phase == TouchPhase.Moved)
            {
                const float touchSensitivity = 0.005f;
                // For example, 9 columns give halfColumnCount 4, so x ranges from -4 to 4.
                int halfColumnCount = (SingletonMono<PlaytimeOverseer>.instance.columnCount - 1) / 2;


                // At 0.005 blocks per pixel, a 260-pixel swipe right gives 1.3, which rounds to
                // one column.
                float horizontalTouchDifference = (aTouch.position.x - appleTvRemoteStartInput.x) * touchSensitivity;
                int horizontalBlockShift = Mathf.RoundToInt(horizontalTouchDifference);
                int newControllerTargetX = Mathf.Clamp(appleTvRemoteStartPosition.x + horizontalBlockShift, -halfColumnCount, halfColumnCount);

                // Touch y grows upward while row numbers grow downward, so swiping down increases
                // the row.
                float verticalTouchDifference = (appleTvRemoteStartInput.y - aTouch.position.y) * touchSensitivity;
                int verticalBlockShift = Mathf.RoundToInt(verticalTouchDifference);
                // The row is clamped from 0 to rowsInPlayfield inclusive.
                int newControllerTargetY = Mathf.Clamp(appleTvRemoteStartPosition.y + verticalBlockShift, 0, SingletonMono<PlaytimeOverseer>.instance.rowsInPlayfield);



                // Only update controller display if we actually moved.
                if (newControllerTargetX != controllerTargetPosition.x || newControllerTargetY != controllerTargetPosition.y)
                {
                    controllerTargetPosition.x = newControllerTargetX;
                    controllerTargetPosition.y = newControllerTargetY;
                    updateControllerTargetDisplay();
                }
            }
        }
    }
    private void updateControllerInput()
    {
        // Controller uses blocks for input, not random input
        int targetX = controllerTargetPosition.x;
        int targetY = controllerTargetPosition.y;

        int halfColumnCount = (SingletonMono<PlaytimeOverseer>.instance.columnCount - 1) / 2;
        // At most one step per axis per call, and only when the stick passes the deadzone.
        if (SingletonMono<ControllerSupportManager>.instance.PlayerActions.Navigate.X < -controllerDeadzone)
        {
            targetX = Mathf.Clamp(targetX - 1, -halfColumnCount, halfColumnCount);
        }
        else if (SingletonMono<ControllerSupportManager>.instance.PlayerActions.Navigate.X > controllerDeadzone)
        {
            targetX = Mathf.Clamp(targetX + 1, -halfColumnCount, halfColumnCount);
        }

        // Stick down, a negative Y, moves to a higher row number, which is lower on screen in
        // updateControllerTargetDisplay.
        if (SingletonMono<ControllerSupportManager>.instance.PlayerActions.Navigate.Y < -controllerDeadzone)
        {
            targetY = Mathf.Clamp(targetY + 1, 0, SingletonMono<PlaytimeOverseer>.instance.rowsInPlayfield);
        }
        else if (SingletonMono<ControllerSupportManager>.instance.PlayerActions.Navigate.Y > controllerDeadzone)
        {
            targetY = Mathf.Clamp(targetY - 1, 0, SingletonMono<PlaytimeOverseer>.instance.rowsInPlayfield);
        }

        if (targetX != controllerTargetPosition.x || targetY != controllerTargetPosition.y)
        {
            controllerTargetPosition.x = targetX;
            controllerTargetPosition.y = targetY;
            updateControllerTargetDisplay();

            // Only an actual move starts the delay, so holding the stick moves one block every
            // delayBetweenControllerMoves seconds.
            lastControllerMoveTime = Time.time;
        }
    }



    public bool handleBackButton()
    {
        closePanelPressed();
        // Back is always reported as handled.
        return true;
    }

    public void closePanelPressed()
    {
        if (interactionCanceled != null)
        {
            interactionCanceled();
        }
    }

    public void interactionAtPoint(Vector3 position)
    {
        if (oneShot == false) { return; }
        if (interactionAction != null)
        {
            #region Perform a Cast Raycast in Screen Space

            // The point is converted to world space, then a circle of radius 0.5 is cast 0.1 units
            // downward, filtered by raycastMask.
            Vector3 screenPoint = GameCamera.camera().ScreenToWorldPoint(position);

            RaycastHit2D hit = Physics2D.CircleCast(screenPoint, 0.5f, -Vector2.up, 0.1f, raycastMask);
            if (hit.collider != null)
            {
                // If no BlockLayout is found, null is passed on to interactionAction.
                BlockLayout theLayout = findBlockLayout(hit.collider.transform);
                interactionAt(theLayout);
            }
            #endregion Raycast
        }
    }

    private void interactionAt(BlockLayout theLayout)
    {
        // On false the panel stays armed for another try. On true, both callbacks and oneShot are
        // cleared, so later clicks, Fire presses and cancels no longer reach the caller.
        bool success = interactionAction(theLayout);
        if (success == true)
        {
            interactionAction = null;
            interactionCanceled = null;
            oneShot = false;

            if (controllerTargetReticleInstance != null)
            {
                controllerTargetReticleInstance.SetActive(false);
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        interactionAtPoint(eventData.position);
    }
    
    



    /// <summary>
    /// Walks up the parents until a BlockLayout is found, or returns null at the root.
    /// </summary>
    private BlockLayout findBlockLayout(Transform transform)
    {
        if (transform == null) { return null; }

        BlockLayout theLayout = transform.gameObject.GetComponent<BlockLayout>();
        if (theLayout != null) { return theLayout; }

        return (findBlockLayout(transform.parent));
    }

    // CONTROLLER INTERACTION STUFF!

    private void showControllerTarget()
    {
        // The reticle is created once, and the deadzone is read at the same time.
        if (controllerTargetReticleInstance == null)
        {
            controllerTargetReticleInstance = Instantiate(controllerTargetReticlePrefab);
            controllerTargetReticleInstance.transform.position = SingletonMono<PlaytimeOverseer>.instance.levelBuilder.zeroPosition;
            controllerDeadzone = SingletonMono<ControllerSupportManager>.instance.GetComponent<InControlInputModule>().analogMoveThreshold;
        }

        if (panelIsMovingOut == true)
        {
            controllerTargetReticleInstance.SetActive(false);
            return;
        }
        else
        {
            controllerTargetReticleInstance.SetActive(true);
        }

        

        // Every call recenters the reticle on column 0 and the middle row; for example, 10 rows
        // give row 5.
        controllerTargetPosition.x = 0;
        controllerTargetPosition.y = 0 + SingletonMono<PlaytimeOverseer>.instance.rowsInPlayfield / 2;

        appleTvRemoteStartPosition = new Vector2i(controllerTargetPosition.x, controllerTargetPosition.y);

        updateControllerTargetDisplay();
    }

    private void updateControllerTargetDisplay()
    {
        Vector3 theZero = SingletonMono<PlaytimeOverseer>.instance.levelBuilder.zeroPosition;
        float blockSize = SingletonMono<PlaytimeOverseer>.instance.levelBuilder.blockSize;
        // Each step in x moves blockSize right of zeroPosition and each step in y moves blockSize
        // down; with blockSize 1, cell (-2, 3) lands at zero + (-2, -3).
        controllerTargetReticleInstance.transform.position = new Vector3(theZero.x + (blockSize * controllerTargetPosition.x),
                                                                         theZero.y - (blockSize * controllerTargetPosition.y),
                                                                         theZero.z);
    }


}

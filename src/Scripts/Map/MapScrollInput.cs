/*
 * Scrolls the map horizontally by moving a drag target as the pointer drags. After release the
 * target coasts with decaying speed, and the map snaps back when a map edge crosses the screen
 * center. Centering requests run through an animator that carries an object to a screen point,
 * optionally followed by a cooldown during which IsCenteringObject stays true. dragDidChange fires
 * after position changes, and "MapScrollingDidComplete" is posted after centering or a one-screen
 * jump.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public sealed class MapScrollInput : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler
{
    [Header("Dragging")]
    public bool doLookForInput;
    public Transform dragTarget;

	public float dragStopSpeed = 0.1f;
	public float dragFilter = 0.1f;
    Vector3 downPosition;
    Vector3 targetPosition;
    Vector3 lastDragPosition;
    public Action dragDidChange;

	float dragSpeed;
	bool dragDidStart = false;
	
	/// <summary>
	/// Captured in Awake so centerObject can restore the animator's speed after a slow scroll.
	/// </summary>
	float originalForwardSpeed;
	
    [Header("Edges")]
    public Transform leftMapEdge;
    public Transform rightMapEdge;
    public Transform leftScreenEdge;
    public Transform centerOfScreen;
    public Transform rightScreenEdge;

    [Header("Centering")]
    public SimpleAnimationScrollToCenter centerScroller;
    public SimpleAnimator centerScrollController;
    public float centerCoolingOffTime = 1.0f;
    private bool isCoolingOffFromCentering = false;

    /// <summary>
    /// True while the centering animation plays or its cooldown runs.
    /// </summary>
    public bool IsCenteringObject
    {
        get { return centerScrollController.animationIsPlaying() || isCoolingOffFromCentering; }
    }

    private void Awake()
    {
        originalForwardSpeed = centerScroller.controllingAnimator().forwardSpeed;
    }

	/// <summary>
	/// Any touch stops coasting immediately.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{
		shouldCoast = false;
		dragSpeed = 0;
	}
	
    public void OnBeginDrag(PointerEventData eventData)
    {
        beginDragAtPosition(eventData.position);
    }

    public void OnDrag(PointerEventData eventData)
    {
        dragAtPosition(eventData.position);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragDidEnd();
    }

	Vector3 worldPosition;
	Vector3 worldPositionDelta;
    /// <summary>
    /// A second begin is ignored while a drag is active. The target's current position becomes the
    /// base that later drag deltas are added to.
    /// </summary>
    public void beginDragAtPosition(Vector3 position)
    {
        if (doLookForInput == false)
        {
            return;
        }

        if (dragDidStart)
        {
            return;
        }
        
        shouldCoast =false;
        
        dragDidStart = true;
        
        dragSpeed = 0;
        
        downPosition = MapController.instance.mapCamera.ScreenToWorldPoint(position);
        targetPosition = dragTarget.position;
        lastDragPosition = downPosition;

        NotificationServer.instance.postNotification("MapScrollingDidBegin");
    }

    public void dragAtPosition(Vector3 position)
    {
        if (doLookForInput == false)
        {
            return;
        }
        
        if (dragDidStart == false)
        {
            return;
        }

        // Converts through the map camera so the target follows the finger in world units, and
        // only the x part of the delta is applied.
        worldPosition = MapController.instance.mapCamera.ScreenToWorldPoint(position);

        worldPositionDelta = worldPosition - lastDragPosition;

        lastDragPosition = worldPosition;

        targetPosition.x += worldPositionDelta.x;
	    // Smooths the speed toward the latest frame delta. Starting from 0 with a delta of 4 it
	    // becomes 3, and then 3.75 if the next delta is also 4.
	    dragSpeed = Mathf.Lerp(dragSpeed, worldPositionDelta.x, 0.75f);

        dragTarget.transform.position = targetPosition;

        if (dragDidChange != null)
        {
            dragDidChange();
        }
    }

    public void dragDidEnd()
    {
        if (doLookForInput == false)
        {
            return;
        }

        dragDidStart = false;

        if (dragDidChange != null)
        {
            dragDidChange();
        }

        snapToEdge();
    }

    /// <summary>
    /// A left edge past the screen center snaps left, and a right edge short of the center snaps
    /// right. Otherwise the map coasts only if the release speed exceeds dragStopSpeed.
    /// </summary>
    public void snapToEdge()
    {
        if (leftMapEdge != null)
        {
            if (leftMapEdge.position.x > centerOfScreen.position.x)
            {
                snapToLeftEdge();
                return;
            }
        }

        if (rightMapEdge != null)
        {
            if (rightMapEdge.position.x < centerOfScreen.position.x)
            {
                snapToRightEdge();
                MDebug.LogGreen("SNAP TO RIGHT EDGE!!!!");
                return;
            }
        }
	    
	    if (Mathf.Abs(dragSpeed) > dragStopSpeed)
	    {
		    shouldCoast = true;
	    }

    }

	bool shouldCoast = false;
	/// <summary>
	/// Coasting adds dragSpeed each frame. The edge checks use the position from the previous
	/// frame, and a crossed edge stops coasting and snaps instead of applying the step.
	/// </summary>
	public void Update()
	{
		if (shouldCoast == false)
		{
			return;
		}

		targetPosition.x += dragSpeed;
	
		if (leftMapEdge != null)
        {
            if (leftMapEdge.position.x > centerOfScreen.position.x)
            {
	            shouldCoast = false;
	            snapToEdge();
	            return;
            }
        }

        if (rightMapEdge != null)
        {
            if (rightMapEdge.position.x < centerOfScreen.position.x)
            {
                shouldCoast = false;
                snapToEdge();
	            return;
            }
        }
		
		dragTarget.transform.position = targetPosition;


	    // With dragFilter 0.1 the speed loses a tenth each frame (5 becomes 4.5) until it falls
	    // below dragStopSpeed.
	    dragSpeed = Mathf.Lerp(dragSpeed, 0, dragFilter);
	    
	    if (Mathf.Abs(dragSpeed) < dragStopSpeed)
	    {
	    	shouldCoast = false;
	    }


	    if (dragDidChange != null)
	    {
		    dragDidChange();
	    }

	}

    public void snapToLeftEdge()
    {
        if (leftMapEdge == null)
        {
            return;
        }

		centerObject(leftMapEdge, leftScreenEdge, false,false);

    }

    public void snapToRightEdge()
    {
        if (rightMapEdge == null)
        {
            return;
        }

        centerObject(rightMapEdge, rightScreenEdge, false,false);
    }

    /// <summary>
    /// Shifts the target by the distance between the screen edge markers, to the right for a
    /// positive direction, with no edge snap. targetPosition is read again at the next drag start.
    /// </summary>
    public void scrollOneScreen(float direction = 1)
    {
        StopAllCoroutines();
        
        forceStopCoasting();

        float deltaX = rightScreenEdge.localPosition.x - leftScreenEdge.localPosition.x;

        Vector3 newPosition = dragTarget.localPosition;

        newPosition.x += (deltaX * direction);

        dragTarget.localPosition = newPosition;

        dragSpeed = 0;
        shouldCoast = false;

        if (dragDidChange != null)
        {
            dragDidChange();
        }

        NotificationServer.instance.postNotification("MapScrollingDidComplete");
    }

    /// <summary>
    /// True when the right map edge is at or left of the right screen edge.
    /// </summary>
    public bool rightEdgeIsOnScreen()
    {
        if (rightMapEdge.position.x > rightScreenEdge.position.x)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Stopping coroutines also drops a cooldown timer left from an earlier call. A slow scroll
    /// forces the animator speed to 1, and a normal one restores the speed saved in Awake.
    /// </summary>
    public void centerObject(Transform objectToPutInCenter, Transform centerPoint, bool slowScroll = false, bool isInputCooldownNeeded = false)
    {
        // cancel any currently playing cooloff period
        isCoolingOffFromCentering = false;

        StopAllCoroutines();

        forceStopCoasting();

        centerScroller.controllingAnimator().forwardSpeed = slowScroll ? 1 : originalForwardSpeed;

        centerScroller.objectToPutInCenter = objectToPutInCenter;

        centerScroller.centerPoint = centerPoint;

        centerScroller.setDirection(true);

        centerScrollController.goForward(() =>
        {
            if (dragDidChange != null)
            {
                dragDidChange();
            }

            NotificationServer.instance.postNotification("MapScrollingDidComplete");
        });

        // The cooldown timer starts when the animation starts. With centerCoolingOffTime 1, the
        // flag clears one second after the call, however long the scroll itself takes.
        isCoolingOffFromCentering = isInputCooldownNeeded;

        if (isCoolingOffFromCentering)
        {
            AnimationHelper.playAfterDelay(this, centerCoolingOffTime, () =>
            {
                isCoolingOffFromCentering = false;
            });
        }
    }

    public void forceStopCoasting()
    {
        dragSpeed = 0;
        shouldCoast = false;
    }
}

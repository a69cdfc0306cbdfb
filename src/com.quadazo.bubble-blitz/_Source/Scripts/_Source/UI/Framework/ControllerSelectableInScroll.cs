/*
 * Keeps a UI element inside the visible part of its scroll view when keyboard or controller
 * navigation selects it. On select it measures the element's height on screen as a 0–1 fraction.
 * If the element is within the top or bottom margin, it shifts the scroll content by the shortfall
 * scaled to the canvas reference height. Parent lookups happen lazily on the first such selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class ControllerSelectableInScroll : MonoBehaviour, ISelectHandler
{
	private bool bootstrapped;

	private CanvasScaler theCanvasScaler;

	private Camera uiCamera;

	private RectTransform theScrollingRect;

	private RectTransform myRectTransform;

	public float PercentMinFromTop = 0.1f;

	public float PercentMinFromBottom = 0.1f;

	private void Bootstrap()
	{
		theCanvasScaler = GetComponentInParent<CanvasScaler>();
		if (theCanvasScaler == null)
		{
			MDebug.LogError("[ControllerSelectableInScroll] Could not find a CanvasScaler as the parent of GameObject named: " + base.gameObject.name, base.gameObject);
			base.enabled = false;
			return;
		}
		uiCamera = SingletonMono<MenuController>.instance.getUICamera();
		ScrollRect scrollRect = GetComponentInParent<ScrollRect>();
		if (scrollRect == null)
		{
			MDebug.LogError("[ControllerSelectableInScroll] Could not find a ScrollRect as the parent of GameObject named: " + base.gameObject.name, base.gameObject);
			base.enabled = false;
		}
		else
		{
			theScrollingRect = scrollRect.content;
			myRectTransform = GetComponent<RectTransform>();
			bootstrapped = true;
		}
	}

	public void OnSelect(BaseEventData eventData)
	{
		if (!SingletonMono<ControllerSupportManager>.instance.LastInputTypeIsTouchOrMouse)
		{
			if (!bootstrapped)
			{
				Bootstrap();
			}
			float distanceFromTop = 0f;
			float distanceFromBottom = 0f;
			// With no UI camera the element's position is read as screen pixels; otherwise it is
			// mapped to viewport space, where 0 is the bottom and 1 the top.
			if (uiCamera == null)
			{
				float height = Screen.height;
				distanceFromTop = (height - myRectTransform.position.y) / height;
				distanceFromBottom = myRectTransform.position.y / height;
			}
			else
			{
				Vector3 viewportPoint = uiCamera.WorldToViewportPoint(myRectTransform.position);
				distanceFromTop = 1f - viewportPoint.y;
				distanceFromBottom = viewportPoint.y;
			}
			if (distanceFromTop < PercentMinFromTop)
			{
				// Example: a top margin of 0.1, an element 0.04 from the top and a reference
				// height of 1920 give (0.1 - 0.04) * 1920 = 115.2 units of scroll; the top check
				// wins if both margins are breached.
				float scrollDown = (PercentMinFromTop - distanceFromTop) * theCanvasScaler.referenceResolution.y;
				theScrollingRect.anchoredPosition = new Vector2(theScrollingRect.anchoredPosition.x, theScrollingRect.anchoredPosition.y - scrollDown);
			}
			else if (distanceFromBottom < PercentMinFromBottom)
			{
				float scrollUp = (PercentMinFromBottom - distanceFromBottom) * theCanvasScaler.referenceResolution.y;
				theScrollingRect.anchoredPosition = new Vector2(theScrollingRect.anchoredPosition.x, theScrollingRect.anchoredPosition.y + scrollUp);
			}
		}
	}
}

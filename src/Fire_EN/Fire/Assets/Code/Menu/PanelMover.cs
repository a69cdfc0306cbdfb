/*
 * Fades a panel's CanvasGroup in and out and tells the panel's scripts about each phase by
 * broadcasting messages such as setPanelContext, panelWillMoveIn, panelDidMoveOut and panelDidTap.
 * Each move bumps moveCount. The later steps of a move compare it with the value they captured, so
 * a newer move, even one started by a message handler, cancels the older move's remaining work.
 * Fades run as coroutines on the MenuController singleton. They finish at once when the time is
 * zero or that runner is missing or inactive.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public sealed class PanelMover : MonoBehaviour, IPointerClickHandler
{
	public float moveInTime = 0.2f;

	public float moveOutTime = 0.2f;

	public string panelName;

	public bool closeButtonWasShowing;

	private bool moving;

	private bool isShowing;

	/// <summary>
	/// Move counter; a step that sees a different count stops.
	/// </summary>
	private int moveCount;

	private CanvasGroup canvasGroup;

	private MonoBehaviour lerpRunner;

	private Coroutine lerpRoutine;

	public bool isMoving()
	{
		return moving;
	}

	public bool panelIsShowing()
	{
		return isShowing;
	}

	private void sendPanelMessage(string message, object argument = null)
	{
		gameObject.BroadcastMessage(message, argument, SendMessageOptions.DontRequireReceiver);
	}

	public void moveIn(object context)
	{
		int thisMove = ++moveCount;
		isShowing = true;
		moving = true;
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		if (context != null)
		{
			sendPanelMessage("setPanelContext", context);
		}
		// A setPanelContext handler may itself have started another move.
		if (thisMove != moveCount)
		{
			return;
		}
		sendPanelMessage("panelWillMoveIn");
		if (thisMove != moveCount)
		{
			return;
		}
		lerpGroup(0f, 1f, moveInTime, () =>
		{
			if (thisMove != moveCount)
			{
				return;
			}
			moving = false;
			sendPanelMessage("panelDidMoveIn");
		});
	}

	public void reShow(object context)
	{
		if (context != null)
		{
			sendPanelMessage("setPanelContext", context);
		}
		sendPanelMessage("panelWillReShow");
	}

	public void moveOut(bool animated = true)
	{
		int thisMove = ++moveCount;
		isShowing = false;
		moving = true;
		sendPanelMessage("panelWillMoveOut");
		if (thisMove != moveCount)
		{
			return;
		}
		lerpGroup(1f, 0f, animated ? moveOutTime : 0f, () =>
		{
			if (thisMove != moveCount)
			{
				return;
			}
			moving = false;
			sendPanelMessage("panelDidMoveOut");
			if (thisMove == moveCount)
			{
				// The object is deactivated only once the move-out has completed and no newer move
				// has begun.
				gameObject.SetActive(false);
			}
		});
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Taps count only on a panel that is fully shown, not animating, and on top of the
		// MenuController stack.
		if (!isShowing || moving)
		{
			return;
		}
		MenuController menu = SingletonMono<MenuController>.instance;
		if (menu != null && !menu.panelIsOnTop(this))
		{
			return;
		}
		sendPanelMessage("panelDidTap");
	}

	private void lerpGroup(float from, float to, float time, Action completion)
	{
		if (lerpRoutine != null && lerpRunner != null)
		{
			lerpRunner.StopCoroutine(lerpRoutine);
		}
		lerpRoutine = null;
		if (canvasGroup == null)
		{
			canvasGroup = GetComponent<CanvasGroup>();
		}
		if (canvasGroup != null)
		{
			// The panel is not interactable during a fade. It becomes interactable again only if
			// the fade ends above zero alpha.
			canvasGroup.interactable = false;
			canvasGroup.alpha = from;
		}
		Action finish = () =>
		{
			if (canvasGroup != null)
			{
				canvasGroup.alpha = to;
				canvasGroup.interactable = to > 0f;
			}
			completion();
		};
		lerpRunner = SingletonMono<MenuController>.instance;
		if (time <= 0f || lerpRunner == null || !lerpRunner.isActiveAndEnabled)
		{
			finish();
			return;
		}
		lerpRoutine = AnimationHelper.lerpMe(lerpRunner, time, (float t) =>
		{
			if (canvasGroup != null)
			{
				canvasGroup.alpha = Mathf.Lerp(from, to, t);
			}
		}, finish);
	}
}

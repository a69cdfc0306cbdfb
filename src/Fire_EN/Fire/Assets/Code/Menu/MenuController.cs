/*
 * Keeps a stack of UI panels, building each one on first use from a prefab under Resources/Panels,
 * and moves them in and out through PanelMover. switchMainGroup places a "main group" panel at the
 * bottom; pop and hide refuse to remove it. When the stack empties, the main group is shown again
 * by name. Every stack change stamps lastTimePanelChanged, and removed panels stay in movingOut
 * until their exit animation ends. When a panel is covered, the shared CloseButton's visibility is
 * saved on it, and it is restored when that panel is revealed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class MenuController : SingletonMono<MenuController>
{
	/// <summary>
	/// The lookup tries the name as given under this folder, then again with its first letter
	/// upper-cased.
	/// </summary>
	private const string panelResourceFolder = "Panels/";

	public ScreenSafeController screenSafeController;

	public Camera uiCamera;

	/// <summary>
	/// Seconds since level load at the latest stack change.
	/// </summary>
	public float lastTimePanelChanged;

	/// <summary>
	/// Used to rebuild the main group when the stack empties; empty means there is no main group.
	/// </summary>
	private string mainGroupName = string.Empty;

	private PanelMover mainPanel;

	/// <summary>
	/// The last element is the top, visible panel.
	/// </summary>
	private List<PanelMover> panelStack = new List<PanelMover>();

	/// <summary>
	/// Keys are compared case-insensitively, so "purchaseError" and "PurchaseError" share one
	/// instance. Nothing here removes entries, so a panel is built at most once per name.
	/// </summary>
	private Dictionary<string, PanelMover> builtPanels = new Dictionary<string, PanelMover>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Holds panels taken off the stack whose exit animation may still be running. panelIsMoving
	/// prunes them.
	/// </summary>
	private List<PanelMover> movingOut = new List<PanelMover>();

	/// <summary>
	/// Only this wrapper logs a missing MenuController; the other static wrappers return quietly.
	/// </summary>
	public static void showUI(string name, object context = null)
	{
		if (instance == null)
		{
			MDebug.LogError("[MenuController] showUI(" + name + ") without a MenuController in the scene");
			return;
		}
		instance.showPanel(name, context);
	}

	public static void popUI()
	{
		if (instance == null)
		{
			return;
		}
		instance.popPanel();
	}

	public static void hideUI(string name)
	{
		if (instance == null)
		{
			return;
		}
		instance.hidePanel(name);
	}

	public static void clearToMain()
	{
		if (instance == null)
		{
			return;
		}
		instance.clearPanelsToMain();
	}

	public static void switchMainGroup(string name)
	{
		if (instance == null)
		{
			return;
		}
		instance.switchMainPanel(name);
	}

	public static string mainGroup()
	{
		if (instance == null)
		{
			return string.Empty;
		}
		return instance.mainGroupName;
	}

	public static bool panelIsShowing(string name)
	{
		if (instance == null || string.IsNullOrEmpty(name))
		{
			return false;
		}
		PanelMover panel;
		// True for any built panel in the stack, even one covered by other panels.
		return instance.builtPanels.TryGetValue(name, out panel) && instance.panelStack.Contains(panel);
	}

	/// <summary>
	/// Moves every stacked panel out without animation, top first. It then forgets the main group
	/// and hides the close button. Built panels remain cached.
	/// </summary>
	public void bootstrap()
	{
		if (screenSafeController == null)
		{
			screenSafeController = GetComponentInChildren<ScreenSafeController>(true);
		}
		for (int i = panelStack.Count - 1; i >= 0; i--)
		{
			panelStack[i].moveOut(false);
		}
		panelStack.Clear();
		mainPanel = null;
		mainGroupName = string.Empty;
		hideButtonMask();
		CloseButton.show(false);
		lastTimePanelChanged = Time.timeSinceLevelLoad;
		MDebug.Log("[MenuController] bootstrap");
	}

	/// <summary>
	/// Returns a copy ordered top first, so changing it does not touch the stack.
	/// </summary>
	public List<PanelMover> currentPanels()
	{
		List<PanelMover> panels = new List<PanelMover>(panelStack);
		panels.Reverse();
		return panels;
	}

	public PanelMover panelWithName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		PanelMover panel;
		if (builtPanels.TryGetValue(name, out panel) && panel != null)
		{
			return panel;
		}
		return null;
	}

	public bool panelIsOnTop(PanelMover panel)
	{
		return panelStack.Count > 0 && panelStack[panelStack.Count - 1] == panel;
	}

	/// <summary>
	/// Destroyed or finished panels are pruned first, so the list does not grow without limit.
	/// </summary>
	public bool panelIsMoving()
	{
		movingOut.RemoveAll(p => p == null || !p.isMoving());
		if (movingOut.Count > 0)
		{
			return true;
		}
		for (int i = 0; i < panelStack.Count; i++)
		{
			if (panelStack[i].isMoving())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A panel already in the stack is not pushed twice. Everything above it is removed and it is
	/// re-shown with the new context. Example: with [Main, A, B], showPanel("A") removes B and
	/// re-shows A.
	/// </summary>
	public void showPanel(string name, object context = null)
	{
		PanelMover panel = findOrBuildPanel(name);
		if (panel == null)
		{
			return;
		}
		int index = panelStack.IndexOf(panel);
		if (index >= 0)
		{
			MDebug.Log("[MenuController] showPanel " + panel.panelName + " (already showing)");
			for (int i = panelStack.Count - 1; i > index; i--)
			{
				removePanelAt(i);
			}
			revealTop(context);
			return;
		}
		MDebug.Log("[MenuController] showPanel " + panel.panelName);
		coverTop();
		panelStack.Add(panel);
		// Making it the last sibling draws it above the panels already under the same parent.
		panel.transform.SetAsLastSibling();
		panelChanged();
		panel.moveIn(context);
	}

	/// <summary>
	/// Panels can be removed from any depth. Only removing the top reveals anything, because
	/// removing a middle panel leaves the top visible.
	/// </summary>
	public void hidePanel(string name)
	{
		PanelMover panel = panelWithName(name);
		if (panel == null)
		{
			return;
		}
		int index = panelStack.IndexOf(panel);
		if (index < 0)
		{
			return;
		}
		if (panel == mainPanel)
		{
			MDebug.LogWarning("[MenuController] hidePanel " + panel.panelName + ": the main group is not hidden, switch the main group instead");
			return;
		}
		MDebug.Log("[MenuController] hidePanel " + panel.panelName);
		bool wasOnTop = index == panelStack.Count - 1;
		removePanelAt(index);
		if (wasOnTop)
		{
			revealTopOrMain();
		}
	}

	public void hideButtonMask()
	{
		if (panelIsShowing("PlayfieldHighlightPanel"))
		{
			hideUI("PlayfieldHighlightPanel");
		}
	}

	public Camera getUICamera()
	{
		return uiCamera;
	}

	/// <summary>
	/// Screen pixels per vertical canvas unit. Example: a 2160-pixel screen and a 1080-unit canvas
	/// give 2. It returns 1 when this is not a RectTransform or its height is not positive.
	/// </summary>
	public float verticalScaleFactor()
	{
		RectTransform canvasRect = transform as RectTransform;
		if (canvasRect == null || canvasRect.rect.height <= 0f)
		{
			return 1f;
		}
		return Screen.height / canvasRect.rect.height;
	}

	public Vector3 screenPositionForUIPosition(Vector3 uiPosition)
	{
		Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(uiCamera, uiPosition);
		return new Vector3(screenPoint.x, screenPoint.y, 0f);
	}

	/// <summary>
	/// Without a camera argument it uses GameCamera's camera. With no camera at all, x and y are
	/// taken as screen coordinates. When the point cannot be mapped onto the canvas plane, the
	/// canvas position is returned.
	/// </summary>
	public Vector3 uiPositionForWorldPosition(Vector3 worldPosition, Camera worldCamera = null)
	{
		if (worldCamera == null && GameCamera.instance != null)
		{
			worldCamera = GameCamera.camera();
		}
		Vector2 screenPoint = worldCamera == null ? new Vector2(worldPosition.x, worldPosition.y) : (Vector2)worldCamera.WorldToScreenPoint(worldPosition);
		RectTransform canvasRect = transform as RectTransform;
		if (canvasRect == null)
		{
			return new Vector3(screenPoint.x, screenPoint.y, 0f);
		}
		Vector2 localPoint;
		if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPoint, uiCamera, out localPoint))
		{
			return canvasRect.position;
		}
		return canvasRect.TransformPoint(new Vector3(localPoint.x, localPoint.y, 0f));
	}

	/// <summary>
	/// After removing the top, it reveals the panel now on top, or re-shows the main group if the
	/// stack emptied.
	/// </summary>
	private void popPanel()
	{
		if (panelStack.Count == 0)
		{
			return;
		}
		PanelMover top = panelStack[panelStack.Count - 1];
		if (top == mainPanel)
		{
			MDebug.LogWarning("[MenuController] popUI: " + top.panelName + " is the main group, nothing to pop");
			return;
		}
		MDebug.Log("[MenuController] popUI " + top.panelName);
		removePanelAt(panelStack.Count - 1);
		revealTopOrMain();
	}

	/// <summary>
	/// If the main panel is not stacked, everything is removed and the main group is shown by name.
	/// If it is already on top, nothing happens. Otherwise everything above it is removed and it is
	/// re-shown.
	/// </summary>
	private void clearPanelsToMain()
	{
		int mainIndex = mainPanel == null ? -1 : panelStack.IndexOf(mainPanel);
		if (mainIndex < 0)
		{
			for (int i = panelStack.Count - 1; i >= 0; i--)
			{
				removePanelAt(i);
			}
			if (!string.IsNullOrEmpty(mainGroupName))
			{
				showPanel(mainGroupName);
			}
			return;
		}
		if (mainIndex == panelStack.Count - 1)
		{
			return;
		}
		MDebug.Log("[MenuController] clearToMain " + mainPanel.panelName);
		for (int i = panelStack.Count - 1; i > mainIndex; i--)
		{
			removePanelAt(i);
		}
		revealTop(null);
	}

	private void switchMainPanel(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return;
		}
		PanelMover panel = findOrBuildPanel(name);
		if (panel == null)
		{
			return;
		}
		// Already the main panel at the bottom, so there is nothing to switch.
		if (panel == mainPanel && panelStack.IndexOf(panel) == 0)
		{
			return;
		}
		MDebug.Log("[MenuController] switchMainGroup " + panel.panelName);
		PanelMover oldMain = mainPanel;
		mainGroupName = panel.panelName;
		mainPanel = panel;
		int index = panelStack.IndexOf(panel);
		// A panel that is already stacked keeps its place. Only the panels below it are removed,
		// which makes it the bottom, and it is not moved in again.
		if (index >= 0)
		{
			for (int i = index - 1; i >= 0; i--)
			{
				removePanelAt(i);
			}
			return;
		}
		if (oldMain != null && panelStack.Contains(oldMain))
		{
			removePanelAt(panelStack.IndexOf(oldMain));
		}
		// Index 0 and first sibling put the new main group underneath every open panel.
		panelStack.Insert(0, panel);
		panel.transform.SetAsFirstSibling();
		panelChanged();
		if (panelStack.Count == 1)
		{
			CloseButton.show(false);
			setCloseButtonHandler(null);
		}
		else
		{
			// Covered by other panels, it starts with no saved close button, so revealing it later
			// hides the button.
			panel.closeButtonWasShowing = false;
		}
		panel.moveIn(null);
	}

	/// <summary>
	/// Example: "purchaseError" with no such prefab retries as "PurchaseError". The panel is cached
	/// under the name that loaded, goes under the screen-safe area when there is one, and gets a
	/// PanelMover if the prefab lacks one.
	/// </summary>
	private PanelMover findOrBuildPanel(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			MDebug.LogError("[MenuController] asked for a panel without a name");
			return null;
		}
		PanelMover panel = panelWithName(name);
		if (panel != null)
		{
			return panel;
		}
		string resourceName = name;
		GameObject prefab = Resources.Load<GameObject>(panelResourceFolder + resourceName);
		if (prefab == null)
		{
			resourceName = char.ToUpperInvariant(name[0]) + name.Substring(1);
			prefab = Resources.Load<GameObject>(panelResourceFolder + resourceName);
		}
		if (prefab == null)
		{
			MDebug.LogError("[MenuController] There is no panel named '" + name + "' (no view at Resources/" + panelResourceFolder + name + ")");
			return null;
		}
		Transform parent = screenSafeController != null ? screenSafeController.transform : transform;
		GameObject panelObject = Instantiate(prefab, parent, false);
		panelObject.name = resourceName;
		panel = panelObject.GetComponent<PanelMover>();
		if (panel == null)
		{
			panel = panelObject.AddComponent<PanelMover>();
		}
		panel.panelName = resourceName;
		builtPanels[resourceName] = panel;
		MDebug.Log("[MenuController] built panel " + resourceName);
		return panel;
	}

	/// <summary>
	/// Saves whether the close button was visible for the panel being covered, then hides it and
	/// clears its handler so the incoming panel starts without one.
	/// </summary>
	private void coverTop()
	{
		if (panelStack.Count > 0)
		{
			PanelMover top = panelStack[panelStack.Count - 1];
			top.closeButtonWasShowing = closeButtonIsShowing();
		}
		CloseButton.show(false);
		setCloseButtonHandler(null);
	}

	private void revealTopOrMain()
	{
		if (panelStack.Count == 0)
		{
			if (!string.IsNullOrEmpty(mainGroupName))
			{
				showPanel(mainGroupName);
			}
			else
			{
				CloseButton.show(false);
				setCloseButtonHandler(null);
			}
			return;
		}
		revealTop(null);
	}

	/// <summary>
	/// A top panel that is not showing moves in with the context. A panel still showing gets its
	/// saved close-button state back, a cleared handler, and a re-show message.
	/// </summary>
	private void revealTop(object context)
	{
		if (panelStack.Count == 0)
		{
			return;
		}
		PanelMover top = panelStack[panelStack.Count - 1];
		panelChanged();
		if (!top.panelIsShowing())
		{
			top.moveIn(context);
			return;
		}
		CloseButton.show(top.closeButtonWasShowing);
		setCloseButtonHandler(null);
		top.reShow(context);
	}

	/// <summary>
	/// The panel leaves the stack before moveOut runs. It is tracked in movingOut so panelIsMoving
	/// stays true during its exit.
	/// </summary>
	private void removePanelAt(int index)
	{
		PanelMover panel = panelStack[index];
		panelStack.RemoveAt(index);
		panelChanged();
		if (!movingOut.Contains(panel))
		{
			movingOut.Add(panel);
		}
		panel.moveOut();
	}

	private void panelChanged()
	{
		lastTimePanelChanged = Time.timeSinceLevelLoad;
	}

	/// <summary>
	/// False when there is no CloseButton or no button object.
	/// </summary>
	private bool closeButtonIsShowing()
	{
		CloseButton closeButton = SingletonMono<CloseButton>.instance;
		return closeButton != null && closeButton.closeButton != null && closeButton.closeButton.activeSelf;
	}

	private void setCloseButtonHandler(Action handler)
	{
		CloseButton closeButton = SingletonMono<CloseButton>.instance;
		if (closeButton != null)
		{
			closeButton.closeButtonHandler = handler;
		}
	}
}

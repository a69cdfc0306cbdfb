/*
 * Delivers taps and drags by calling Unity's ExecuteEvents on a chosen object instead of
 * raycasting from a screen point. Objects are found by their slash-joined hierarchy path or its
 * tail. Before a tap, and before a drag given by path, covered checks MenuController's panel list
 * for a full-screen backdrop above the target and drops the input if one is found. The drag that
 * takes a GameObject skips that check and steps FrameLoop once per move, so handlers see the
 * motion across frames.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The touch screen: a tap or a drag on an object shown on screen reaches its pointer and drag handlers, as Unity's input module would deliver them;
// a panel with a full-screen backdrop takes the touches meant for the panels below it, the map, the playfield and the bars (which stay on top
// of the screens that the bottom bar opens, BackButtonHandler's main menu type panels).
public static class Taps
{
	public static GameObject find(string path)
	{
		// If several active objects match, the last one enumerated wins. A tail needs a slash
		// before it, so "MapCanvas" matches ".../MapCamera/MapCanvas" but not ".../OldMapCanvas".
		return Object.FindObjectsOfType<Transform>()
			.Where(t => t.gameObject.activeInHierarchy && (pathOf(t) == path || pathOf(t).EndsWith("/" + path)))
			.Select(t => t.gameObject)
			.LastOrDefault();
	}

	public static string pathOf(Transform t)
	{
		return t.parent == null ? t.name : pathOf(t.parent) + "/" + t.name;
	}

	public static bool tap(string path)
	{
		GameObject target = find(path);
		if (target == null)
		{
			Debug.Log("[start] nothing to tap at " + path);
			return false;
		}
		return tap(target);
	}

	public static bool tap(GameObject target)
	{
		// With no point given, the target's world position becomes the pointer's screen position.
		return tap(target, target.transform.position);
	}

	public static bool tap(string path, Vector2 screenPoint)
	{
		GameObject target = find(path);
		if (target == null)
		{
			Debug.Log("[start] nothing to tap at " + path);
			return false;
		}
		return tap(target, screenPoint);
	}

	/// <summary>
	/// Panels with these names never count as covering a control on the top or bottom bar.
	/// </summary>
	static readonly string[] barScreens = { "CraftingPanel", "ShopPanel", "EventsListPanel", "ProgressPanel" };

	static bool covered(GameObject target)
	{
		var panels = MenuController.instance.currentPanels();
		PanelMover own = target.GetComponentInParent<PanelMover>();
		// below is how many panels from the top may cover the target. A target in a panel at index
		// 2 is checked against panels 0 and 1. A target under a CloseButton gets 0, so nothing
		// covers it. A target outside every panel is checked against all but the last panel, so
		// with four panels the top three. An index of -1, or an empty list, makes Take yield
		// nothing.
		int below = own == null ? (target.GetComponentInParent<CloseButton>() == null ? panels.Count - 1 : 0) : panels.IndexOf(own);
		bool inBar = own == null && (target.GetComponentInParent<TopBar>() != null || target.GetComponentInParent<BottomBar>() != null);
		// A panel covers when its own transform or one of its direct children is a backdrop;
		// deeper descendants are not examined.
		PanelMover cover = panels.Take(below).Where(panel => !inBar || !barScreens.Contains(panel.name)).FirstOrDefault(panel => new[] { panel.transform }.Concat(panel.transform.Cast<Transform>()).Any(isBackdrop));
		if (cover != null)
		{
			Debug.Log("[start] " + target.name + " is covered by " + cover.name);
		}
		return cover != null;
	}

	// A full-screen graphic that takes raycasts.
	static bool isBackdrop(Transform t)
	{
		Graphic graphic = t.GetComponent<Graphic>();
		RectTransform rect = t as RectTransform;
		// The size is the local rect, so a backdrop scaled up from a smaller rect does not count.
		return graphic != null && graphic.isActiveAndEnabled && graphic.raycastTarget && rect != null && rect.rect.width >= 1080f && rect.rect.height >= 1920f;
	}

	public static bool tap(GameObject target, Vector2 screenPoint)
	{
		if (covered(target))
		{
			return false;
		}
		// Down, up and click run in that order, each bubbling from the target to its nearest
		// ancestor with that handler. The result is true only when a click handler was found.
		var pointer = new PointerEventData(EventSystem.current) { position = screenPoint, pressPosition = screenPoint, pointerPress = target };
		ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerDownHandler);
		ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerUpHandler);
		return ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerClickHandler) != null;
	}

	public static bool drag(string path, Vector2 from, Vector2 to)
	{
		GameObject target = find(path);
		if (target == null)
		{
			Debug.Log("[start] nothing to drag at " + path);
			return false;
		}
		// Only this overload checks for covering panels; EditorInput.dragOnto calls the GameObject
		// overload directly.
		if (covered(target))
		{
			return false;
		}
		drag(target, from, to);
		return true;
	}

	public static void drag(GameObject target, Vector2 from, Vector2 to, int steps = 12, GameObject onto = null)
	{
		var pointer = new PointerEventData(EventSystem.current) { position = from, pressPosition = from, pointerPress = target, pointerDrag = target };
		ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerDownHandler);
		// A frame passes between the press and the start of the drag.
		FrameLoop.Step();
		pointer.dragging = true;
		ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.beginDragHandler);
		// Each step moves an equal share of the way, one frame apiece: with the default 12 steps,
		// a drag from (0, 0) to (120, 0) gives a delta of (10, 0) each frame.
		for (int i = 1; i <= steps; i++)
		{
			Vector2 next = Vector2.Lerp(from, to, (float)i / steps);
			pointer.delta = next - pointer.position;
			pointer.position = next;
			ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.dragHandler);
			FrameLoop.Step();
		}
		if (onto != null)
		{
			// The drop object is entered before the release, so end-drag handlers can read it from
			// pointerEnter.
			pointer.pointerEnter = onto;
			ExecuteEvents.ExecuteHierarchy(onto, pointer, ExecuteEvents.pointerEnterHandler);
		}
		// The release carries no movement, only the final position.
		pointer.delta = Vector2.zero;
		ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerUpHandler);
		ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.endDragHandler);
		pointer.dragging = false;
	}
}

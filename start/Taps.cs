using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

// The touch screen: a tap on an object shown on screen reaches its pointer handlers, as Unity's input module would deliver it.
public static class Taps
{
	public static GameObject find(string path)
	{
		return Object.FindObjectsOfType<Transform>()
			.Where(t => t.gameObject.activeInHierarchy && pathOf(t).EndsWith(path) && (pathOf(t) == path || pathOf(t).EndsWith("/" + path)))
			.Select(t => t.gameObject)
			.LastOrDefault();
	}

	static string pathOf(Transform t)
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
		var pointer = new PointerEventData(EventSystem.current) { position = target.transform.position, pointerPress = target };
		ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerDownHandler);
		ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerUpHandler);
		return ExecuteEvents.ExecuteHierarchy(target, pointer, ExecuteEvents.pointerClickHandler) != null;
	}
}

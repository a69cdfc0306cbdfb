using UnityEngine;

// What the scene builders make: a named object under a parent (at a point), and a view from Resources instantiated under a parent.
public static class SceneObjects
{
	public static GameObject make(string name, Transform parent, bool isUI = false)
	{
		GameObject go = isUI ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}

	public static GameObject make(string name, Transform parent, float x, float y)
	{
		GameObject go = make(name, parent);
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}

	public static GameObject view(string path, Transform parent)
	{
		GameObject go = Object.Instantiate(Resources.Load<GameObject>(path), parent, false);
		go.name = go.name.Replace("(Clone)", "");
		return go;
	}
}

using UnityEngine;
using UnityEngine.UI;
using static SceneObjects;

// The map's scene objects, under the MapController's object (made inactive by BootScene, activated with it): the map object that
// MapController.enableMap shows and hides, holding the map camera, its canvas with the scroll input, the scroll parent that the map
// sections (Resources/Map/Section*) are spawned into, and the screen edges that the scrolling snaps to.
// Map units are canvas pixels: the camera shows 1080 x 1920 of them.
public static class MapScene
{
	public static void build(MapController mapController)
	{
		Transform root = mapController.transform;
		mapController.mapObject = make("Map", root);

		mapController.mapCamera = make("MapCamera", mapController.mapObject.transform).AddComponent<Camera>();
		mapController.mapCamera.orthographicSize = 960f;

		RectTransform canvas = rect("MapCanvas", mapController.mapCamera.transform, 1080f);
		canvas.gameObject.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;

		RectTransform input = rect("MapScrollInput", canvas, 1080f);
		input.gameObject.AddComponent<Image>();
		SimpleAnimator centerAnimator = input.gameObject.AddComponent<SimpleAnimator>();
		centerAnimator.duration = 0.5f;
		SimpleAnimationScrollToCenter centerScroller = input.gameObject.AddComponent<SimpleAnimationScrollToCenter>();
		MapScrollInput scrollInput = input.gameObject.AddComponent<MapScrollInput>();
		scrollInput.doLookForInput = true;
		scrollInput.leftScreenEdge = edge("LeftScreenEdge", input, -540f);
		scrollInput.centerOfScreen = edge("CenterOfScreen", input, 0f);
		scrollInput.rightScreenEdge = edge("RightScreenEdge", input, 540f);
		scrollInput.dragTarget = rect("MapScrollParent", input, 0f);
		scrollInput.centerScrollController = centerAnimator;
		scrollInput.centerScroller = centerScroller;
		centerScroller.targetTransform = scrollInput.dragTarget;
		mapController.scrollInput = scrollInput;

		mapController.comingSoonSection = Resources.Load<GameObject>("Map/ComingSoonSection").GetComponent<MapSection>();
		mapController.sections.Add(section("Map/Section0", 0, 1, 10));
		mapController.sections.Add(section("Map/Section1", 1, 11, 20));
	}

	static MapSectionAssetProxyData section(string path, int sectionIndex, int startLevel, int endLevel)
	{
		return new MapSectionAssetProxyData
		{
			theSection = new AssetProxy { assetPath = path },
			sectionIndex = sectionIndex,
			startLevel = startLevel,
			endLevel = endLevel
		};
	}

	static Transform edge(string name, Transform parent, float x)
	{
		RectTransform t = rect(name, parent, 0f);
		t.localPosition = new Vector3(x, 0f, 0f);
		return t;
	}

	static RectTransform rect(string name, Transform parent, float width)
	{
		RectTransform t = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
		t.SetParent(parent, false);
		if (width > 0f)
		{
			t.sizeDelta = new Vector2(width, 1920f);
		}
		return t;
	}
}

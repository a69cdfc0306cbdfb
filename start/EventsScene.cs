using UnityEngine;

// The boot scene's objects for the events, under their own root (made inactive by BootScene, activated with it): the GameSparksController
// that the leaderboards boot with (its server is the unreachable stand-in), and the event map sections (Resources/Map) that EventsController
// loads an event's map from.
public static class EventsScene
{
	public static void build(GameObject root, Transform menu)
	{
		SceneObjects.make("GameSparksController", root.transform).AddComponent<GameSparksController>();
		Object.FindObjectOfType<EventsController>(true).eventMapSections = new[] { new AssetProxy { assetPath = "Map/EventMapSpring" } };
	}
}

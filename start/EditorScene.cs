using System.Collections;
using UnityEngine;

// The level editor's scene, as the Unity player would load it: the game's scene objects (its controllers load the levels and level sets,
// the playfield holds the ProceduralLevelFactory, MenuController shows the panels), the LevelEditorController with the playfield's factory
// and the camera it takes snapshots with, and the editor's build panel shown once the boot is done. The editor runs inside the game's
// objects (embedded), so its Play button hands the level to the game in place.
public static class EditorScene
{
	public static Bootstrapper build()
	{
		Bootstrapper bootstrapper = BootScene.build();

		GameObject editor = new GameObject("LevelEditor");
		editor.SetActive(false);
		LevelEditorController controller = editor.AddComponent<LevelEditorController>();
		controller.isEmbedded = true;
		controller.factory = Object.FindObjectOfType<ProceduralLevelFactory>(true);
		controller.snapshotCamera = new GameObject("SnapshotCamera").AddComponent<Camera>();
		controller.snapshotCamera.transform.SetParent(editor.transform, false);
		controller.snapshotCamera.orthographicSize = 960f;
		controller.snapshotCamera.transform.position = new Vector3(540f, 960f, -10f);
		editor.SetActive(true);

		controller.StartCoroutine(showBuildPanel(bootstrapper));
		return bootstrapper;
	}

	static IEnumerator showBuildPanel(Bootstrapper bootstrapper)
	{
		yield return new WaitUntil(() => bootstrapper.hasBooted && GameObject.Find("BootUI") == null);
		MenuController.showUI("LevelEditorBuildPanel");
	}
}

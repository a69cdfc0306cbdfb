using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using static SceneObjects;

// The boot scene's objects for the back button, controller, debug panel and testbot, under their own root (made inactive by BootScene, activated with it):
// the event system with the controller's input module on the ControllerSupportManager's object (no controller is connected), the testbot's
// script runner, the finger images that AutotestController shows while it taps, and the aim helper that throws for the bot (its position is
// the screen point where its drag starts, its aim point below it).
public static class ToolsScene
{
	public static void build(GameObject root, Transform menu)
	{
		ControllerSupportManager controllers = Object.FindObjectOfType<ControllerSupportManager>(true);
		controllers.gameObject.AddComponent<EventSystem>();
		controllers.InputModule = controllers.gameObject.AddComponent<InControlInputModule>();

		make("AutotestScriptController", root.transform).AddComponent<AutotestScriptController>();

		AutotestController autotest = Object.FindObjectOfType<AutotestController>(true);
		autotest.fingerUp = make("FingerUp", autotest.fingerMover.transform);
		autotest.fingerDown = make("FingerDown", autotest.fingerMover.transform);

		AutotestAimHelper aimHelper = make("AutotestAimHelper", root.transform).AddComponent<AutotestAimHelper>();
		aimHelper.transform.position = new Vector3(540f, 900f, 0f);
		aimHelper.aimPoint = make("AimPoint", aimHelper.transform).transform;
		aimHelper.aimPoint.localPosition = new Vector3(0f, -400f, 0f);
	}
}

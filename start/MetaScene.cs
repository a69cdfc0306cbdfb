using SVGImporter;
using UnityEngine;
using UnityEngine.UI;
using static SceneObjects;

// The boot scene's objects for achievements, narrative, options, cloud save, notifications, support codes, rate me, share and analytics, under their own root (made inactive by BootScene, activated with it):
// the CodeRedeemController that DeepLinkController finds, posting to the local redeem server (stubs/RedeemServer, started once a process on this machine's loopback) in place of its fixed URL,
// the ShareController that writes the share picture, and the ShareCamera with the square canvas (picture, score, level, logo) that HighScorePanel's picture is taken from.
public static class MetaScene
{
	static RedeemServer redeemServer;

	public static void build(GameObject root, Transform menu)
	{
		// Kept in a static field, so building again reuses the one server and its url.
		if (redeemServer == null)
		{
			redeemServer = new RedeemServer();
		}
		make("CodeRedeemController", root.transform).AddComponent<CodeRedeemController>().customerSupportURL = redeemServer.url;

		make("ShareController", root.transform).AddComponent<ShareController>();
		ShareCamera share = make("ShareCamera", root.transform).AddComponent<ShareCamera>();
		share.theCamera = share.gameObject.AddComponent<Camera>();
		share.theCamera.orthographic = true;
		// An orthographic size of 5 shows 10 world units of height.
		share.theCamera.orthographicSize = 5f;
		// rect makes every piece square, size by size. The canvas is 1024 on each side.
		RectTransform canvas = rect("ShareCanvas", share.transform, 1024f);
		canvas.gameObject.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
		share.canvasRect = canvas;
		share.imageSVG = rect("Picture", canvas, 1024f).gameObject.AddComponent<SVGImage>();
		share.scoreBackground = rect("ScoreBackground", canvas, 400f).gameObject;
		// Each label is a child of its background, so hiding or moving the background takes the
		// label with it.
		share.scoreLabel = rect("Score", share.scoreBackground.transform, 400f).gameObject.AddComponent<Text>();
		share.levelBackground = rect("LevelBackground", canvas, 400f).gameObject;
		share.levelLabel = rect("Level", share.levelBackground.transform, 400f).gameObject.AddComponent<Text>();
		share.logo = rect("Logo", canvas, 300f).gameObject;
	}

	static RectTransform rect(string name, Transform parent, float size)
	{
		RectTransform t = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
		// Passing false keeps the local values as set instead of compensating for the parent's
		// transform.
		t.SetParent(parent, false);
		t.sizeDelta = new Vector2(size, size);
		return t;
	}
}

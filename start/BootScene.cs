using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The boot scene's objects, as the Unity player would load them: made inactive, their fields set, then activated (Awake, OnEnable).
public static class BootScene
{
	static readonly List<GameObject> made = new List<GameObject>();

	public static Bootstrapper build()
	{
		made.Clear();
		make("AnimationHelper").AddComponent<AnimationHelper>();
		make("ApplicationPauseController").AddComponent<ApplicationPauseController>();
		make("ConfigurationController").AddComponent<ConfigurationController>();
		make("LocalizationController").AddComponent<LocalizationController>();
		make("SoundController").AddComponent<SoundController>();
		make("SegmentController").AddComponent<SegmentController>();
		make("GlobalSimpleSpinner").AddComponent<GlobalSimpleSpinner>();
		make("CraftingController").AddComponent<CraftingController>();
		make("SvgLibrary").AddComponent<SvgLibrary>().svgs = new AssetProxy { assetPath = "Svgs/SvgLibrary" };

		ObjectFactory factory = make("ObjectFactory").AddComponent<ObjectFactory>();
		factory.listOfPrefabs = new List<GameObject>();

		buildMenu();
		buildBootUI();

		Bootstrapper bootstrapper = make("Bootstrapper").AddComponent<Bootstrapper>();
		Transform booters = bootstrapper.transform;
		bootstrapper.booters.Add(make("GameStateController", booters).AddComponent<GameStateController>());
		bootstrapper.booters.Add(make("FontBooter", booters).AddComponent<FontBooter>());
		bootstrapper.booters.Add(make("ObjectFactoryBooter", booters).AddComponent<ObjectFactoryBooter>());
		bootstrapper.booters.Add(make("SvgLibraryBooter", booters).AddComponent<SvgLibraryBooter>());
		bootstrapper.booters.Add(make("CraftingControllerBooter", booters).AddComponent<CraftingControllerBooter>());
		bootstrapper.booters.Add(make("SoundBooter", booters).AddComponent<SoundBooter>());
		bootstrapper.booters.Add(make("ResolutionController", booters).AddComponent<ResolutionController>());
		bootstrapper.booters.Add(make("SegmentControllerBooter", booters).AddComponent<SegmentControllerBooter>());

		foreach (GameObject go in made)
		{
			go.SetActive(true);
		}
		return bootstrapper;
	}

	static void buildMenu()
	{
		GameObject menu = make("MenuCanvas", null, true);
		((RectTransform)menu.transform).sizeDelta = new Vector2(1080f, 1920f);
		menu.AddComponent<Canvas>();
		menu.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080f, 1920f);
		MenuController menuController = menu.AddComponent<MenuController>();
		RectTransform safe = rect("ScreenSafe", menu.transform);
		safe.sizeDelta = new Vector2(1080f, 1920f);
		menuController.screenSafeController = safe.gameObject.AddComponent<ScreenSafeController>();

		CloseButton closeButton = make("CloseButton", menu.transform, true).AddComponent<CloseButton>();
		closeButton.closeButton = make("Close", closeButton.transform, true);
		closeButton.closeButton.SetActive(false);
		closeButton.closeButton.AddComponent<Button>().onClick.AddPersistentListener(closeButton, "closeButtonWasPressed", null);
		closeButton.pauseButton = make("Pause", closeButton.transform, true);
		MenuGoForward pause = closeButton.pauseButton.AddComponent<MenuGoForward>();
		closeButton.pauseButton.AddComponent<Button>().onClick.AddPersistentListener(pause, "showUIGroup", "PausePanel");
	}

	static void buildBootUI()
	{
		GameObject root = make("BootUI", null, true);
		root.AddComponent<Canvas>();
		GameObject panelObject = make("BootLoadingPanel", root.transform, true);
		CanvasScaler scaler = panelObject.AddComponent<CanvasScaler>();
		scaler.referenceResolution = new Vector2(1080f, 1920f);
		SimpleAnimator fade = panelObject.AddComponent<SimpleAnimator>();
		fade.duration = 0.5f;
		SimpleAnimationCanvasGroupAlpha fadeAlpha = panelObject.AddComponent<SimpleAnimationCanvasGroupAlpha>();
		fadeAlpha.canvasGroup = root.AddComponent<CanvasGroup>();
		fadeAlpha.alpha = AnimationCurve.Linear(0f, 1f, 0.5f, 0f);

		BootLoadingPanel panel = panelObject.AddComponent<BootLoadingPanel>();
		panel.fadeAnimation = fade;
		panel.rootUIObjectToDestroy = root;
		panel.zipperTop = rect("ZipperTop", panelObject.transform);
		panel.zipperBottom = rect("ZipperBottom", panelObject.transform);
		panel.zipperMask = rect("ZipperMask", panelObject.transform);
		panel.companyLogos = rect("CompanyLogos", panel.zipperMask);
		panel.hipsterParent = rect("HipsterLogo", panel.companyLogos);
		panel.mightyParent = rect("MightyLogo", panel.companyLogos);
		panel.hipsterTargetRotation = new Vector3(0f, 0f, -10f);
		panel.mightyTargetRotation = new Vector3(0f, 0f, 10f);
		panel.rotationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		panel.logoAnimations = new[] { make("PiffleLogo", panel.companyLogos, true).AddComponent<Animator>() };
	}

	static RectTransform rect(string name, Transform parent)
	{
		return (RectTransform)make(name, parent, true).transform;
	}

	static GameObject make(string name, Transform parent = null, bool isUI = false)
	{
		GameObject go = isUI ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		go.SetActive(false);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		made.Add(go);
		return go;
	}
}

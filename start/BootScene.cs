/*
 * build creates every controller root, the menu canvas and the parts it hands to separate scene
 * builders, then the boot loading UI and the Bootstrapper with its booters. make records each root
 * object in made while it is inactive. Children are created active but stay asleep under an
 * inactive root. Assets are mostly wired as paths on proxies, while a few are loaded from
 * Resources during the build. build ends by activating the roots in creation order and returns the
 * Bootstrapper.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The boot scene's objects, as the Unity player would load them: made inactive, their fields set, then activated (Awake, OnEnable).
public static class BootScene
{
	/// <summary>
	/// Root objects of the current build, in creation order. Children aren't listed because
	/// activating a root wakes them.
	/// </summary>
	static readonly List<GameObject> made = new List<GameObject>();

	public static Bootstrapper build()
	{
		// Cleared so each build activates only the roots it made itself.
		made.Clear();
		make("AnimationHelper").AddComponent<AnimationHelper>();
		make("ApplicationPauseController").AddComponent<ApplicationPauseController>();
		make("ConfigurationController").AddComponent<ConfigurationController>();
		make("LocalizationController").AddComponent<LocalizationController>();
		make("SoundController").AddComponent<SoundController>();
		make("SegmentController").AddComponent<SegmentController>();
		make("GlobalSimpleSpinner").AddComponent<GlobalSimpleSpinner>();
		make("CraftingController").AddComponent<CraftingController>();
		// The SVG library, the bundle images and the event images below all point to the same
		// asset path.
		make("SvgLibrary").AddComponent<SvgLibrary>().svgs = new AssetProxy { assetPath = "Svgs/SvgLibrary" };
		make("EconomyController").AddComponent<EconomyController>().bundleImageLibrary = new AssetProxy { assetPath = "Svgs/SvgLibrary" };
		// Unlike the proxies, this list is loaded from Resources now, and its items are appended
		// to the controller's icons.
		make("PowerupController").AddComponent<PowerupController>().iconSvgs.AddRange(Resources.Load<AssetProxyListSvgs>("Svgs/SvgLibrary").Items);
		make("LevelController").AddComponent<LevelController>();
		make("DifficultyController").AddComponent<DifficultyController>();
		make("HeroesJourneyController").AddComponent<HeroesJourneyController>();
		EventsController events = make("EventsController").AddComponent<EventsController>();
		events.eventPreviewImageLibrary.assetPath = "Svgs/SvgLibrary";
		events.stickerImageLibrary.assetPath = "Svgs/SvgLibrary";
		NarrativeController narrative = make("NarrativeController").AddComponent<NarrativeController>();
		narrative.chatNarrativesProxy.assetPath = "Narrative/ChatNarratives";
		narrative.chatNarrativesForEventsProxy.assetPath = "Narrative/ChatNarratives";
		// The chest holder is a child of the narrative object, so it wakes together with it.
		narrative.chestNarrativeHolderPrefab = make("ChestNarrativeHolder", narrative.transform).AddComponent<NarrativeChestHolder>();
		ParticleController particles = make("ParticleController").AddComponent<ParticleController>();
		particles.particleLibraryPrefab.assetPath = "Particles/ParticleLibrary";
		// The camera prefab is loaded now, and only its UIParticleCamera component is stored.
		particles.uiParticleCamPrefab = Resources.Load<GameObject>("Prefabs/UIParticleCamera").GetComponent<UIParticleCamera>();
		GameObject particleCamera = make("ParticleCamera");
		// The tag is set while the object is still inactive, before any component wakes.
		particleCamera.tag = "ParticleCamera";
		particleCamera.AddComponent<Camera>();
		make("LifeController").AddComponent<LifeController>();
		make("PushNotificationController").AddComponent<PushNotificationController>();
		AchievementController achievements = make("AchievementController").AddComponent<AchievementController>();
		buildAchievementHandlers(achievements);
		make("HintsController").AddComponent<HintsController>();
		make("LocalNotificationController").AddComponent<LocalNotificationController>();
		make("SpecialOfferController").AddComponent<SpecialOfferController>();
		make("RateMeController").AddComponent<RateMeController>();
		make("BackButtonHandler").AddComponent<BackButtonHandler>();
		GameObject autotest = make("AutotestController");
		// The finger object is a child of the autotest object and is stored as its finger mover.
		autotest.AddComponent<AutotestController>().fingerMover = make("Finger", autotest.transform);
		autotest.AddComponent<AutotestGifCapture>();
		autotest.AddComponent<AutotestScreenCapture>();
		MapScene.build(make("MapController").AddComponent<MapController>());
		PlayfieldScene.build(make("Playfield"));

		ObjectFactory factory = make("ObjectFactory").AddComponent<ObjectFactory>();
		factory.listOfPrefabs = new List<GameObject>();
		foreach (string prefab in new[] { "TreasureItem", "PolymorphBlockBullet", "KnockBlockBullet", "DocBlockAddBlockBullet", "DocBlockPolymorphBullet", "PolymorphTransformEffect" })
		{
			// Each name loads from Resources/Prefabs and is added to the factory in the listed
			// order.
			factory.listOfPrefabs.Add(Resources.Load<GameObject>("Prefabs/" + prefab));
		}

		// The menu is built before the four scene builders because each one receives its
		// transform.
		Transform menu = buildMenu();
		EconomyScene.build(make("EconomyScene"), menu);
		EventsScene.build(make("EventsScene"), menu);
		MetaScene.build(make("MetaScene"), menu);
		ToolsScene.build(make("ToolsScene"), menu);
		buildBootUI();

		// The Bootstrapper and GameFlowController are the last roots made, so they are activated
		// after every other root.
		Bootstrapper bootstrapper = make("Bootstrapper").AddComponent<Bootstrapper>();
		bootstrapper.gameFlowController = make("GameFlowController").AddComponent<GameFlowController>();
		// Booters are children of the Bootstrapper and aren't in made, so they wake when it is
		// activated. The list keeps the order in which they are added below.
		Transform booters = bootstrapper.transform;
		bootstrapper.booters.Add(make("GameStateController", booters).AddComponent<GameStateController>());
		bootstrapper.booters.Add(make("PiffleAnalyticsController", booters).AddComponent<PiffleAnalyticsController>());
		bootstrapper.booters.Add(make("TimeController", booters).AddComponent<TimeController>());
		bootstrapper.booters.Add(make("FontBooter", booters).AddComponent<FontBooter>());
		bootstrapper.booters.Add(make("ObjectFactoryBooter", booters).AddComponent<ObjectFactoryBooter>());
		bootstrapper.booters.Add(make("SvgLibraryBooter", booters).AddComponent<SvgLibraryBooter>());
		bootstrapper.booters.Add(make("CraftingControllerBooter", booters).AddComponent<CraftingControllerBooter>());
		bootstrapper.booters.Add(make("SoundBooter", booters).AddComponent<SoundBooter>());
		bootstrapper.booters.Add(make("ParticleControllerBooter", booters).AddComponent<ParticleControllerBooter>());
		bootstrapper.booters.Add(make("ResolutionController", booters).AddComponent<ResolutionController>());
		bootstrapper.booters.Add(make("SegmentControllerBooter", booters).AddComponent<SegmentControllerBooter>());
		bootstrapper.booters.Add(make("EconomyBooter", booters).AddComponent<EconomyBooter>());
		bootstrapper.booters.Add(make("PowerupControllerBooter", booters).AddComponent<PowerupControllerBooter>());
		bootstrapper.booters.Add(make("LevelControllerBooter", booters).AddComponent<LevelControllerBooter>());
		bootstrapper.booters.Add(make("EventsControllerBooter", booters).AddComponent<EventsControllerBooter>());
		bootstrapper.booters.Add(make("NarrativeControllerBooter", booters).AddComponent<NarrativeControllerBooter>());
		bootstrapper.booters.Add(make("AchievementControllerBooter", booters).AddComponent<AchievementControllerBooter>());
		bootstrapper.booters.Add(make("HintsControllerBooter", booters).AddComponent<HintsControllerBooter>());
		bootstrapper.booters.Add(make("LocalNotificationControllerBooter", booters).AddComponent<LocalNotificationControllerBooter>());
		bootstrapper.booters.Add(make("SpecialOfferControllerBooter", booters).AddComponent<SpecialOfferControllerBooter>());
		bootstrapper.booters.Add(make("RateMeControllerBooter", booters).AddComponent<RateMeControllerBooter>());
		bootstrapper.booters.Add(make("DeepLinkController", booters).AddComponent<DeepLinkController>());
		bootstrapper.booters.Add(make("TenjinController", booters).AddComponent<TenjinController>());
		bootstrapper.booters.Add(make("AutotestControllerBooter", booters).AddComponent<AutotestControllerBooter>());

		// Activation runs Awake and OnEnable on each root and its active children, in the order
		// the roots were made.
		foreach (GameObject go in made)
		{
			go.SetActive(true);
		}
		return bootstrapper;
	}

	// The handler prefabs, one a behaviour key of Config/Achievements.txt; the configured ones count a boost, block types or a notification.
	static void buildAchievementHandlers(AchievementController achievements)
	{
		GameObject prefabs = make("AchievementHandlerPrefabs", achievements.transform);
		// This container is a child, so the final activation loop never reaches it, and handlers
		// under it don't wake here.
		prefabs.SetActive(false);
		T handler<T>(string key) where T : AchievementHandler
		{
			// Each handler is a named child of the inactive container and is registered in
			// handlerPrefabs.
			T prefab = make(key, prefabs.transform).AddComponent<T>();
			achievements.handlerPrefabs.Add(prefab);
			return prefab;
		}
		handler<AchievementHandlerCountBlocks>("CountBlocks");
		handler<AchievementHandlerCountIngredients>("CountIngredients");
		handler<AchievementHandlerCountPatterns>("CountPatterns");
		handler<AchievementHandlerCountCraftedPiffles>("CountCraftedPiffles");
		handler<AchievementHandlerCountPineapples>("CountPineapples");
		handler<AchievementHandlerPowerupActivated>("CountPowerupActivated");
		handler<AchievementHandlerRandomizerActivated>("CountRandomizerActivated");
		void boost(string key, BoostType boostType)
		{
			AchievementHandlerCountBoosts counter = handler<AchievementHandlerCountBoosts>(key);
			// The same key names the object and serves as the behaviour key.
			counter.boostBehaviourKey = key;
			counter.trackedBoost = boostType;
		}
		boost("CountSuperPiffle", BoostType.superPiffle);
		boost("CountBounceVision", BoostType.bounceVision);
		boost("CountCanOfPiffles", BoostType.canOfPiffles);
		void blocks(string key, params BlockType[] blockTypes)
		{
			AchievementHandlerCountBlockTypes counter = handler<AchievementHandlerCountBlockTypes>(key);
			counter.blockTypeBehaviourKey = key;
			counter.validBlockTypes = new List<BlockType>(blockTypes);
		}
		blocks("CountPinatas", BlockType.pinata);
		// One key can count several block types. CountIceBlocks counts both iceRolling and
		// iceLeftRight.
		blocks("CountIceBlocks", BlockType.iceRolling, BlockType.iceLeftRight);
		blocks("CountBoomBlocks", BlockType.bombSquare, BlockType.bombHorizontal, BlockType.bombVertical);
		blocks("CountOozeBlocks", BlockType.ooze);
		blocks("CountShatterBlocks", BlockType.scatter);
		blocks("CountChangelingBlocks", BlockType.polymorph);
		blocks("CountKnockBlocks", BlockType.knock);
		blocks("CountIceCubes", BlockType.rotating);
		blocks("CountArmoredBlocks", BlockType.armouredAngle, BlockType.armouredSquareOneSide, BlockType.armouredSquareTwoSides);
		void notes(string key, string notificationName, string noteFilter = null)
		{
			AchievementHandlerCountNotifications counter = handler<AchievementHandlerCountNotifications>(key);
			counter.notificationBehaviourKey = key;
			counter.notificationName = notificationName;
			counter.noteFilter = noteFilter;
		}
		notes("CountRows", "ClearedSolidRowCountChanged");
		notes("CountThreeStarLevels", "LevelWasThreeStared");
		notes("CountMallets", "MalletWasUsed");
		notes("CountShufflers", "ShufflerWasUsed");
		notes("CountBombs", "BombDidLaunch");
		notes("CountFreezes", "FreezeWasUsed");
		// The same notification feeds two counters that differ only in their filter, "star" or
		// "map".
		notes("CountStarChests", "RewardChestOpened", "star");
		notes("CountMapChests", "RewardChestOpened", "map");
		notes("CountDailyGifts", "FreeDailyGiftClaimed");
		notes("CountStickers", "StickerUnlocked");
	}

	static Transform buildMenu()
	{
		// Created with a RectTransform and sized to the 1080×1920 reference resolution that its
		// scaler also uses.
		GameObject menu = make("MenuCanvas", null, true);
		((RectTransform)menu.transform).sizeDelta = new Vector2(1080f, 1920f);
		menu.AddComponent<Canvas>();
		menu.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080f, 1920f);
		MenuController menuController = menu.AddComponent<MenuController>();
		RectTransform safe = rect("ScreenSafe", menu.transform);
		safe.sizeDelta = new Vector2(1080f, 1920f);
		menuController.screenSafeController = safe.gameObject.AddComponent<ScreenSafeController>();

		// The top bar view is looked up so its pause button can be shared with the CloseButton
		// below.
		TopBar topBar = SceneObjects.view("Bars/TopBar", menu.transform).GetComponent<TopBar>();
		SceneObjects.view("Bars/BottomBar", menu.transform);

		CloseButton closeButton = make("CloseButton", menu.transform, true).AddComponent<CloseButton>();
		// The outer object holds the CloseButton component. This child with the same name is the
		// visible button, and it stays hidden until CloseButton.show turns it on.
		closeButton.closeButton = make("CloseButton", closeButton.transform, true);
		closeButton.closeButton.SetActive(false);
		// A click calls closeButtonWasPressed on the outer component, which plays the sound and
		// then runs the panel's handler or pops the UI.
		closeButton.closeButton.AddComponent<Button>().onClick.AddPersistentListener(closeButton, "closeButtonWasPressed", null);
		// CloseButton's pause handling presses the top bar's own pause button.
		closeButton.pauseButton = topBar.pauseButton.gameObject;
		return menu.transform;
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
		// The CanvasGroup sits on the UI root so the fade affects the whole boot UI. The curve
		// falls from 1 to 0 over 0.5, matching the animator's 0.5 duration.
		fadeAlpha.canvasGroup = root.AddComponent<CanvasGroup>();
		fadeAlpha.alpha = AnimationCurve.Linear(0f, 1f, 0.5f, 0f);

		BootLoadingPanel panel = panelObject.AddComponent<BootLoadingPanel>();
		panel.fadeAnimation = fade;
		// The panel is given the root it should destroy.
		panel.rootUIObjectToDestroy = root;
		panel.zipperTop = rect("ZipperTop", panelObject.transform);
		panel.zipperBottom = rect("ZipperBottom", panelObject.transform);
		panel.zipperMask = rect("ZipperMask", panelObject.transform);
		panel.companyLogos = rect("CompanyLogos", panel.zipperMask);
		panel.hipsterParent = rect("HipsterLogo", panel.companyLogos);
		panel.mightyParent = rect("MightyLogo", panel.companyLogos);
		// The two logos are set to turn in opposite directions, -10 and +10 degrees about the z
		// axis.
		panel.hipsterTargetRotation = new Vector3(0f, 0f, -10f);
		panel.mightyTargetRotation = new Vector3(0f, 0f, 10f);
		panel.rotationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		panel.logoAnimations = new[] { make("PiffleLogo", panel.companyLogos, true).AddComponent<Animator>() };
	}

	static RectTransform rect(string name, Transform parent)
	{
		// Always a UI child, so the cast to RectTransform holds.
		return (RectTransform)make(name, parent, true).transform;
	}

	static GameObject make(string name, Transform parent = null, bool isUI = false)
	{
		// UI objects get a RectTransform from the start, which the casts in rect and buildMenu
		// need.
		GameObject go = isUI ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		if (parent != null)
		{
			// A child keeps its local transform, stays active itself and isn't tracked, so it
			// wakes when its root is activated.
			go.transform.SetParent(parent, false);
			return go;
		}
		// A root starts inactive and is recorded, so none of its components wake until the loop at
		// the end of build.
		go.SetActive(false);
		made.Add(go);
		return go;
	}
}

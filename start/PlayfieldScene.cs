using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

// The playfield's scene objects, under the Playfield object (made inactive by BootScene, activated with it): the level factory with its block pool,
// the PlaytimeOverseer, the game camera, the character with its ball launcher and aiming arrow, the lower edge, the block numbers and the drag input.
// Prefabs are views under Resources/Prefabs. World units: a block is 2.55 wide, 7 columns centred on x = 0, the top row at y = 10.2.
public static class PlayfieldScene
{
	const int blockLayer = 9;

	public static void build(GameObject playfield)
	{
		Transform root = playfield.transform;

		ProceduralLevelFactory factory = playfield.AddComponent<ProceduralLevelFactory>();
		factory.zeroPosition = new Vector3(-3f * factory.blockSize, 10.2f, 0f);
		factory.blockLayerMask = 1 << blockLayer;
		ProceduralBlockPool pool = playfield.AddComponent<ProceduralBlockPool>();
		pool.blockPrefab = Resources.Load<GameObject>("Prefabs/Block").GetComponent<BlockLayout>();

		Camera camera = make("GameCamera", root).AddComponent<Camera>();
		camera.transform.localPosition = new Vector3(0f, 0f, -10f);
		camera.orthographicSize = 16f;
		camera.gameObject.AddComponent<GameCamera>().theCamera = camera;

		GameObject character = make("Character", root, 0f, -9.2f);
		CharacterAnimator characterAnimator = buildCharacter(character);
		BombThrower bombThrower = character.AddComponent<BombThrower>();
		bombThrower.bombVisual = characterAnimator.characterGeo.Find("BombGeo").gameObject;

		BallLauncher launcher = make("BallLauncher", character.transform, 0f, 0.6f).AddComponent<BallLauncher>();
		launcher.characterTransform = character.transform;
		launcher.centerPlayPosition = make("CenterPlayPosition", root, 0f, -9.2f).transform;
		launcher.standardBallPrefab = Resources.Load<GameObject>("Prefabs/Ball").GetComponent<Physics2DBall>();
		GameObject bomb = Object.Instantiate(launcher.standardBallPrefab.gameObject, root, false);
		bomb.name = "BombBall";
		bomb.SetActive(false);
		launcher.theBomb = bomb.GetComponent<Physics2DBall>();
		launcher.ballGeo = characterAnimator.characterGeo.Find("BallGeo").gameObject;
		launcher.bombGeo = bombThrower.bombVisual;
		launcher.arrowPointer = buildArrow(launcher.transform);
		launcher.characterAnim = characterAnimator;
		launcher.fakeInertia = characterAnimator.characterGeo.GetComponent<CharacterFakeInertia>();
		launcher.xSpot = svg("XSpot", root, "x_spot").transform;
		launcher.xSpot.localPosition = new Vector3(0f, -10f, 0f);
		launcher.xSpot.gameObject.SetActive(false);

		GameObject lowerEdge = make("LowerEdgeCollector", root, 0f, -10.2f);
		lowerEdge.AddComponent<Collider2D>();
		lowerEdge.AddComponent<LowerEdgeCollector>();

		GameObject sidekick = make("Sidekick", root, -7.5f, -9.2f);
		sidekick.AddComponent<SidekickController>().animator = make("SidekickGeo", sidekick.transform).AddComponent<Animator>();
		sidekick.SetActive(false);

		buildBlockNumbers(root);
		buildDragInput(root);

		PlaytimeOverseer overseer = playfield.AddComponent<PlaytimeOverseer>();
		overseer.sidekick = sidekick.GetComponent<SidekickController>();
		Transform drops = make("StartingBoostDrops", root, 0f, 8f).transform;
		overseer.farLeftDrop = make("FarLeftDrop", drops, -2f * factory.blockSize, 0f).transform;
		overseer.leftDrop = make("LeftDrop", drops, -factory.blockSize, 0f).transform;
		overseer.middleDrop = make("MiddleDrop", drops, 0f, 0f).transform;
		overseer.rightDrop = make("RightDrop", drops, factory.blockSize, 0f).transform;
		overseer.farRightDrop = make("FarRightDrop", drops, 2f * factory.blockSize, 0f).transform;
		overseer.effectParticleSource = make("EffectParticleSource", root).transform;
	}

	static CharacterAnimator buildCharacter(GameObject character)
	{
		CharacterAnimator animator = character.AddComponent<CharacterAnimator>();
		animator.resetToCenter = character.AddComponent<SimpleAnimator>();
		animator.resetToCenter.duration = 0.5f;
		animator.characterXOffset = AnimationCurve.Linear(animator.maxRightSideExtent, 0f, animator.maxRightSideExtent + 1f, -1f);

		GameObject geo = make("CharacterGeo", character.transform);
		animator.characterGeo = geo.transform;
		animator.animatorController = geo.AddComponent<Animator>();
		animator.piffleAnimationObjectActivator = geo.AddComponent<AnimationPiffleActivateObjects>();
		animator.piffleAnimationObjectActivator.piffleAnimator = animator.animatorController;
		animator.piffleAnimationObjectActivator.outfits = new AnimationPiffleActivateObjects.OutfitObjects[]
		{
			outfit(CharacterOutfit.Mallet, svg("Mallet", geo.transform, "outfit_mallet")),
			outfit(CharacterOutfit.Sunglasses, svg("Sunglasses", geo.transform, "outfit_sunglasses")),
			outfit(CharacterOutfit.TrafficPerson, svg("TrafficOutfit", geo.transform, "outfit_traffic"))
		};
		geo.AddComponent<CharacterFakeInertia>();
		svg("Body", geo.transform, "piffle_character");
		CharacterBlink blinker = geo.AddComponent<CharacterBlink>();
		blinker.eyesOpen = svg("EyesOpen", geo.transform, "piffle_eyes_open");
		blinker.eyesClosed = svg("EyesClosed", geo.transform, "piffle_eyes_closed");
		animator.characterBlinker = blinker;
		svg("BallGeo", geo.transform, "piffle").transform.localPosition = new Vector3(0f, 0.6f, 0f);
		GameObject bombGeo = svg("BombGeo", geo.transform, "bomb");
		bombGeo.transform.localPosition = new Vector3(0f, 0.6f, 0f);
		bombGeo.SetActive(false);

		animator.cutOutOverlay = make("CutOutOverlay", character.transform).AddComponent<SimpleAnimator>();
		animator.cutOutOverlay.duration = 0.5f;
		animator.victoryLaunchAnchor = make("VictoryLaunchAnchor", character.transform, 0f, 1f).transform;
		animator.followBallAnchorLeft = make("FollowBallAnchorLeft", character.transform, -1.2f, -0.6f).transform;
		animator.followBallAnchorRight = make("FollowBallAnchorRight", character.transform, 1.2f, -0.6f).transform;
		animator.followBallPrefab = Resources.Load<GameObject>("Prefabs/FollowBall").GetComponent<FollowBall>();
		animator.followBallSpacing = 0.7f;
		return animator;
	}

	static AnimationPiffleActivateObjects.OutfitObjects outfit(CharacterOutfit outfit, GameObject worn)
	{
		worn.SetActive(false);
		return new AnimationPiffleActivateObjects.OutfitObjects { outfit = outfit, objects = new[] { worn } };
	}

	static DottedArrowPointer buildArrow(Transform launcher)
	{
		DottedArrowPointer pointer = make("ArrowPointer", launcher).AddComponent<DottedArrowPointer>();
		pointer.pointerNode = svg("PointerNode", pointer.transform, "arrow_dots");
		BallPathNode next = null;
		for (int i = 2; i >= 0; i--)
		{
			BallPathNode node = make("PathNode" + i, launcher).AddComponent<BallPathNode>();
			GameObject arrow = svg("Arrow", node.transform, "arrow_segment");
			arrow.SetActive(false);
			node.arrowGraphic = arrow.transform;
			node.arrowRenderer = arrow.GetComponent<MeshRenderer>();
			node.nextNode = next;
			next = node;
		}
		pointer.megascopeRootNode = next;
		return pointer;
	}

	static void buildBlockNumbers(Transform root)
	{
		GameObject numbers = make("BlockNumbers", root, true);
		numbers.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
		BlockNumberParent parent = numbers.AddComponent<BlockNumberParent>();
		parent.countLabelPrefab = Resources.Load<GameObject>("Prefabs/BlockCountLabel");
		parent.damageUIPrefab = Resources.Load<GameObject>("Prefabs/BlockDamageUI").GetComponent<BlockDamageUI>();
		parent.bonusUIPrefab = Resources.Load<GameObject>("Prefabs/BlockBonusUI").GetComponent<BlockBonusUI>();
		parent.smallBonusUIPrefab = Resources.Load<GameObject>("Prefabs/SmallBlockBonusUI").GetComponent<BlockBonusUI>();
	}

	static void buildDragInput(Transform root)
	{
		GameObject canvas = make("GameCanvas", root, true);
		((RectTransform)canvas.transform).sizeDelta = new Vector2(1080f, 1920f);
		canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
		canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080f, 1920f);

		GameObject input = make("DragInput", canvas.transform, true);
		((RectTransform)input.transform).sizeDelta = new Vector2(1080f, 1920f);
		SVGImage collector = input.AddComponent<SVGImage>();
		collector.color = Color.clear;
		collector.raycastTarget = false;
		DragInput dragInput = input.AddComponent<DragInput>();
		dragInput.forwardControl = input.AddComponent<ForwardDragControl>();
		dragInput.reverseControl = input.AddComponent<ReverseDragControl>();
	}

	static GameObject svg(string name, Transform parent, string asset)
	{
		GameObject go = make(name, parent);
		go.AddComponent<SVGRenderer>().vectorGraphics = blank(asset);
		return go;
	}

	static SVGAsset blank(string name)
	{
		return new SVGAsset { name = name };
	}

	static GameObject make(string name, Transform parent, float x, float y)
	{
		GameObject go = make(name, parent);
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}

	static GameObject make(string name, Transform parent, bool isUI = false)
	{
		GameObject go = isUI ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}
}

/*
 * Assembles the playfield in code rather than from a saved scene: `build` adds components to the
 * playfield object and to new children, loads prefabs from Resources, and wires the references
 * between them. The helpers each return or attach one piece: the character with its power-up
 * animations, the backdrop, the dotted aiming arrow, and the two canvases. The order in `build`
 * matters because later steps look up objects made earlier. `BallGeo`, `BombGeo` and
 * `CharacterFakeInertia` must exist under the character geometry before the launcher is wired. The
 * overseer's drop points read the factory's block size. The layer constants are the only state
 * shared between methods.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;
using static SceneObjects;

// The playfield's scene objects, under the Playfield object (made inactive by BootScene, activated with it): the level factory with its block pool,
// the PlaytimeOverseer, the game camera, the tilesets and themes, the backdrop, the character with its ball launcher, aiming arrow and power-up
// animations, the walls and the lower edge, the treasure dropper, the doc block, the traffic lights, the tutorials, the block numbers, the drag input
// and the screen clear message. Prefabs are views under Resources/Prefabs. World units: a block is 2.55 wide, 7 columns centred on x = 0
// (the factory's columns run -3...3), the top row at y = 10.2; the camera shows x -9...9.
public static class PlayfieldScene
{
	/// <summary>
	/// Physics layer numbers. The collision loop in build, the factory's mask and the path nodes'
	/// masks are all derived from these, so changing one here changes every rule that uses it.
	/// </summary>
	const int ballLayer = 8;
	const int blockLayer = 9;
	const int capturedBallLayer = 10;
	const int wallLayer = 11;
	const int lowerEdgeLayer = 12;
	/// <summary>
	/// 3.5 block widths, so 3.5 × 2.55 = 8.925: the half width of seven columns and the inner face
	/// of each side wall.
	/// </summary>
	const float wallX = 3.5f * 2.55f;
	/// <summary>
	/// Top of the top row's blocks: 10.2 + 1.275 = 11.475, where the upper wall's lower face sits.
	/// </summary>
	const float upperEdgeY = 10.2f + 2.55f / 2f;

	public static void build(GameObject playfield)
	{
		Transform root = playfield.transform;

		ProceduralLevelFactory factory = playfield.AddComponent<ProceduralLevelFactory>();
		// Bit mask of layer 9, that is 1 << 9 = 512.
		factory.blockLayerMask = 1 << blockLayer;
		ProceduralBlockPool pool = playfield.AddComponent<ProceduralBlockPool>();
		pool.blockPrefab = Resources.Load<GameObject>("Prefabs/Block").GetComponent<BlockLayout>();
		pool.typedBlockPrefabs.Add(typedBlock(BlockType.squareHard, "Prefabs/BlockSquareHard"));
		pool.typedBlockPrefabs.Add(typedBlock(BlockType.ballCrate, "Prefabs/BallCrate"));
		TilesetController tilesets = make("TilesetController", root).AddComponent<TilesetController>();
		tilesets.tilesetHolder = new AssetProxy { assetPath = "Tilesets/Tilesets" };
		tilesets.themeHolder = new AssetProxy { assetPath = "Tilesets/Themes" };
		buildBackdrop(root);

		Camera camera = make("GameCamera", root).AddComponent<Camera>();
		camera.transform.localPosition = new Vector3(0f, 0f, -10f);
		camera.orthographic = true;
		// The orthographic size is half the visible height, so the view spans y -16 to 16. At the
		// 1080 × 1920 aspect that is 32 × 0.5625 = 18 units wide, which gives x -9 to 9.
		camera.orthographicSize = 16f;
		camera.gameObject.AddComponent<GameCamera>().theCamera = camera;

		// The centre point and the character start at the same spot; the character's reset
		// animation moves it back to this point.
		Transform centerPlayPosition = make("CenterPlayPosition", root, 0f, -9.2f).transform;
		GameObject character = make("Character", root, 0f, -9.2f);
		CharacterAnimator characterAnimator = buildCharacter(character, centerPlayPosition);
		BombThrower bombThrower = character.AddComponent<BombThrower>();
		// Transform.Find looks up `BombGeo` by name under the geometry made in buildCharacter. If
		// that child were missing, Find would give null and `.gameObject` would throw.
		bombThrower.bombVisual = characterAnimator.characterGeo.Find("BombGeo").gameObject;

		// Sits 0.6 above the character, the same local height as the BallGeo and BombGeo graphics.
		BallLauncher launcher = make("BallLauncher", character.transform, 0f, 0.6f).AddComponent<BallLauncher>();
		launcher.characterTransform = character.transform;
		launcher.centerPlayPosition = centerPlayPosition;
		launcher.standardBallPrefab = Resources.Load<GameObject>("Prefabs/Ball").GetComponent<Physics2DBall>();
		// The bomb is a clone of the standard ball under the root. It is made inactive at once, so
		// it takes no part in physics until something activates it.
		GameObject bomb = Object.Instantiate(launcher.standardBallPrefab.gameObject, root, false);
		bomb.name = "BombBall";
		bomb.SetActive(false);
		launcher.theBomb = bomb.GetComponent<Physics2DBall>();
		launcher.ballGeo = characterAnimator.characterGeo.Find("BallGeo").gameObject;
		// The same object as the bomb thrower's visual, so both components show and hide one
		// graphic.
		launcher.bombGeo = bombThrower.bombVisual;
		launcher.arrowPointer = buildArrow(launcher.transform);
		launcher.characterAnim = characterAnimator;
		launcher.fakeInertia = characterAnimator.characterGeo.GetComponent<CharacterFakeInertia>();
		launcher.xSpot = svg("XSpot", root, "x_spot").transform;
		// The marker sits at y = -10, 0.8 below the character, and starts hidden.
		launcher.xSpot.localPosition = new Vector3(0f, -10f, 0f);
		launcher.xSpot.gameObject.SetActive(false);

		// Each side wall is 1 wide and centred half a unit outside wallX, at ±9.425, so its inner
		// face lands exactly on ±8.925. Both walls are 40 tall, spanning y -20 to 20.
		wall("LeftWall", root, -wallX - 0.5f, 0f, new Vector2(1f, 40f));
		wall("RightWall", root, wallX + 0.5f, 0f, new Vector2(1f, 40f));
		// Centred at 11.975 with height 1, so its lower face is 11.475. Its width of 19.85 reaches
		// the outer faces of both side walls (±9.925).
		wall("upperEdge", root, 0f, upperEdgeY + 0.5f, new Vector2(2f * wallX + 2f, 1f));
		GameObject lowerEdge = make("LowerEdgeCollector", root, 0f, -10.2f);
		lowerEdge.layer = lowerEdgeLayer;
		// A single segment from -8.925 to 8.925 at y = -10.2, spanning the inside of the walls.
		lowerEdge.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-wallX, 0f), new Vector2(wallX, 0f) };
		lowerEdge.AddComponent<LowerEdgeCollector>();
		// All 32 layers are visited. Balls collide only with blocks, walls and the lower edge, so
		// balls also ignore each other. Captured balls collide only with the lower edge. Pairs not
		// involving layers 8 or 10 keep their earlier settings.
		for (int layer = 0; layer < 32; layer++)
		{
			Physics2D.IgnoreLayerCollision(ballLayer, layer, layer != blockLayer && layer != wallLayer && layer != lowerEdgeLayer);
			Physics2D.IgnoreLayerCollision(capturedBallLayer, layer, layer != lowerEdgeLayer);
		}

		make("TreasureDropper", root).AddComponent<TreasureDropper>();
		view("Prefabs/DocBlock", root);
		view("Prefabs/TrafficLights", root);
		// The mapping list is empty, so no controller button graphics are known. ToolsScene.build
		// later finds this object by type and adds the event system to it, so it has to exist
		// before that runs.
		make("ControllerSupportManager", root).AddComponent<ControllerSupportManager>().ControllerButtonSvgs = new List<ControllerSupportManager.InputDeviceSvgMapping>();
		TutorialScene.build(root);

		// The sidekick stands at x = -7.5, left of the character, and starts inactive.
		GameObject sidekick = make("Sidekick", root, -7.5f, -9.2f);
		sidekick.AddComponent<SidekickController>().animator = make("SidekickGeo", sidekick.transform).AddComponent<Animator>();
		sidekick.SetActive(false);

		buildBlockNumbers(root);
		buildGameCanvas(root);

		PlaytimeOverseer overseer = playfield.AddComponent<PlaytimeOverseer>();
		overseer.sidekick = sidekick.GetComponent<SidekickController>();
		// Five drop points at y = 8, one block size apart and centred on x = 0. With a block size
		// of 2.55 they are -5.1, -2.55, 0, 2.55 and 5.1. The size is read once here, so later
		// changes to it do not move them.
		Transform drops = make("StartingBoostDrops", root, 0f, 8f).transform;
		overseer.farLeftDrop = make("FarLeftDrop", drops, -2f * factory.blockSize, 0f).transform;
		overseer.leftDrop = make("LeftDrop", drops, -factory.blockSize, 0f).transform;
		overseer.middleDrop = make("MiddleDrop", drops, 0f, 0f).transform;
		overseer.rightDrop = make("RightDrop", drops, factory.blockSize, 0f).transform;
		overseer.farRightDrop = make("FarRightDrop", drops, 2f * factory.blockSize, 0f).transform;
		overseer.effectParticleSource = make("EffectParticleSource", root).transform;
	}

	static CharacterAnimator buildCharacter(GameObject character, Transform center)
	{
		CharacterAnimator animator = character.AddComponent<CharacterAnimator>();
		animator.resetToCenter = character.AddComponent<SimpleAnimator>();
		animator.resetToCenter.duration = 0.5f;
		// The move's curve runs from 0 to 1 over time 0 to 0.5, matching the 0.5 duration of the
		// reset animator.
		SimpleAnimationMoveToPosition toCenter = character.AddComponent<SimpleAnimationMoveToPosition>();
		toCenter.targetTransform = character.transform;
		toCenter.startPoint = character.transform;
		toCenter.endPoint = center;
		toCenter.movementCurve = AnimationCurve.EaseInOut(0f, 0f, 0.5f, 1f);
		// A line with slope -1 starting at the right extent, using that field's value at this
		// moment. For example, half a unit past the extent evaluates to -0.5.
		animator.characterXOffset = AnimationCurve.Linear(animator.maxRightSideExtent, 0f, animator.maxRightSideExtent + 1f, -1f);

		// Every visual part of the character lives under this child, so the animator and the
		// power-up animations can move and scale it without moving the character's own transform.
		GameObject geo = make("CharacterGeo", character.transform);
		animator.characterGeo = geo.transform;
		animator.animatorController = geo.AddComponent<Animator>();
		animator.piffleAnimationObjectActivator = geo.AddComponent<AnimationPiffleActivateObjects>();
		animator.piffleAnimationObjectActivator.piffleAnimator = animator.animatorController;
		// Each outfit graphic is hidden by outfit before it is handed to the activator.
		animator.piffleAnimationObjectActivator.outfits = new AnimationPiffleActivateObjects.OutfitObjects[]
		{
			outfit(CharacterOutfit.Mallet, svg("Mallet", geo.transform, "outfit_mallet")),
			outfit(CharacterOutfit.Sunglasses, svg("Sunglasses", geo.transform, "outfit_sunglasses")),
			outfit(CharacterOutfit.TrafficPerson, svg("TrafficOutfit", geo.transform, "outfit_traffic"))
		};
		// The launcher reads this component back through `characterGeo.GetComponent` in build.
		geo.AddComponent<CharacterFakeInertia>();
		svg("Body", geo.transform, "piffle_character");
		CharacterBlink blinker = geo.AddComponent<CharacterBlink>();
		blinker.eyesOpen = svg("EyesOpen", geo.transform, "piffle_eyes_open");
		blinker.eyesClosed = svg("EyesClosed", geo.transform, "piffle_eyes_closed");
		animator.characterBlinker = blinker;
		// BallGeo and BombGeo share the same spot; the bomb starts hidden, so the ball shows
		// first.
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
		buildPowerupAnimations(animator, character.transform, geo.transform);
		return animator;
	}

	static void buildPowerupAnimations(CharacterAnimator animator, Transform character, Transform geo)
	{
		GameObject mallet = make("MalletRunner", character);
		animator.malletBlockAnimation = mallet.AddComponent<SimpleAnimationMalletBlock>();
		animator.malletBlockAnimation.attackAnimator = mallet.AddComponent<SimpleAnimator>();
		animator.malletBlockAnimation.attackAnimator.duration = 1.5f;
		animator.malletBlockAnimation.moverTransform = geo;
		animator.malletBlockAnimation.scaleTransform = geo;
		// Rises from 0 to 1 by time 0.5, holds until 1.2, then returns to 0 at 1.5. This matches
		// the attack's 1.5 duration and the 1.2 flip-back time, and the 0.9 particle trigger falls
		// inside the hold.
		animator.malletBlockAnimation.xMovementCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1.2f, 1f), new Keyframe(1.5f, 0f));
		// AnimationCurve is a class, so x and y share one curve object; editing either field's
		// keys changes both.
		animator.malletBlockAnimation.yMovementCurve = animator.malletBlockAnimation.xMovementCurve;
		// A single key of 1 makes both scale curves constant, so the mallet attack does not resize
		// the character.
		animator.malletBlockAnimation.xScale = new AnimationCurve(new Keyframe(0f, 1f));
		animator.malletBlockAnimation.yScale = new AnimationCurve(new Keyframe(0f, 1f));
		animator.malletBlockAnimation.flipBackTime = 1.2f;
		animator.malletBlockAnimation.particleTrigger = 0.9f;
		animator.malletBlockAnimation.hammerHit = mallet.AddComponent<ParticleSystem>();

		GameObject shuffler = make("Shuffler", character);
		animator.shuffleBlockAnimation = shuffler.AddComponent<SimpleAnimationShuffleAnimation>();
		// No duration is set, so this animator keeps the SimpleAnimator component's own default.
		animator.shuffleBlockAnimation.shuffleAnimator = shuffler.AddComponent<SimpleAnimator>();
		animator.shuffleBlockAnimation.scaleTransform = geo;
		// Both curves meet at 0.5: x widens to 1.2 while y narrows to 0.8, and both return to 1 by
		// time 1.
		animator.shuffleBlockAnimation.xScale = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 1.2f), new Keyframe(1f, 1f));
		animator.shuffleBlockAnimation.yScale = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0.8f), new Keyframe(1f, 1f));
	}

	static void buildBackdrop(Transform root)
	{
		GameObject backdrop = svg("Backdrop", root, "backdrop_default");
		// z = 5 puts the backdrop farther from the camera (z = -10) than the playfield objects at
		// z = 0. The cutout overlay is a child, so it inherits this depth.
		backdrop.transform.localPosition = new Vector3(0f, 0f, 5f);
		PlayfieldBackdropController controller = backdrop.AddComponent<PlayfieldBackdropController>();
		controller.backdrop = backdrop.GetComponent<SVGRenderer>();
		controller.darkenBackDropAnimator = backdrop.AddComponent<SimpleAnimator>();
		controller.cutOutOverlay = svg("CutOutOverlay", backdrop.transform, "backdrop_cutout_default").GetComponent<SVGRenderer>();
		controller.discoEventEffects = make("DiscoEventEffects", backdrop.transform);
		controller.galacticEventEffects = make("GalacticEventEffects", backdrop.transform);
	}

	static ProceduralBlockPool.TypedBlockPrefab typedBlock(BlockType type, string prefab)
	{
		return new ProceduralBlockPool.TypedBlockPrefab { blockType = type, prefab = Resources.Load<GameObject>(prefab).GetComponent<BlockLayout>() };
	}

	static void wall(string name, Transform root, float x, float y, Vector2 size)
	{
		GameObject go = make(name, root, x, y);
		// Wall layer 11 is one of the three layers balls collide with, and it is part of the path
		// nodes' mask.
		go.layer = wallLayer;
		go.AddComponent<BoxCollider2D>().size = size;
		go.AddComponent<WallCollider>();
	}

	static AnimationPiffleActivateObjects.OutfitObjects outfit(CharacterOutfit outfit, GameObject worn)
	{
		// The worn graphic starts hidden; the activator is given the object to show for that
		// outfit.
		worn.SetActive(false);
		return new AnimationPiffleActivateObjects.OutfitObjects { outfit = outfit, objects = new[] { worn } };
	}

	static DottedArrowPointer buildArrow(Transform launcher)
	{
		DottedArrowPointer pointer = make("ArrowPointer", launcher).AddComponent<DottedArrowPointer>();
		pointer.pointerNode = svg("PointerNode", pointer.transform, "arrow_dots");
		BallPathNode next = null;
		// Nodes are made from 2 down to 0, and each new node links to the one made just before it.
		// The chain therefore runs PathNode0 → PathNode1 → PathNode2 → null, and `next` ends at
		// PathNode0. The nodes are children of the launcher, not of the pointer.
		for (int i = 2; i >= 0; i--)
		{
			BallPathNode node = make("PathNode" + i, launcher).AddComponent<BallPathNode>();
			// 512 | 2048 | 4096 = 6656: blocks, walls and the lower edge, the same layers a ball
			// collides with.
			node.collisionLayers = (1 << blockLayer) | (1 << wallLayer) | (1 << lowerEdgeLayer);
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
		// The `true` selects the UI overload of make, so the object gets a RectTransform, which
		// the world-space canvas uses.
		GameObject numbers = make("BlockNumbers", root, true);
		numbers.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
		BlockNumberParent parent = numbers.AddComponent<BlockNumberParent>();
		parent.countLabelPrefab = Resources.Load<GameObject>("Prefabs/BlockCountLabel");
		parent.damageUIPrefab = Resources.Load<GameObject>("Prefabs/BlockDamageUI").GetComponent<BlockDamageUI>();
		parent.bonusUIPrefab = Resources.Load<GameObject>("Prefabs/BlockBonusUI").GetComponent<BlockBonusUI>();
		parent.smallBonusUIPrefab = Resources.Load<GameObject>("Prefabs/SmallBlockBonusUI").GetComponent<BlockBonusUI>();
	}

	static void buildGameCanvas(Transform root)
	{
		// The canvas is sized to the 1080 × 1920 reference resolution that the scaler below is
		// given.
		GameObject canvas = make("GameCanvas", root, true);
		((RectTransform)canvas.transform).sizeDelta = new Vector2(1080f, 1920f);
		canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
		canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080f, 1920f);

		GameObject input = make("DragInput", canvas.transform, true);
		((RectTransform)input.transform).sizeDelta = new Vector2(1080f, 1920f);
		SVGImage collector = input.AddComponent<SVGImage>();
		// A clear colour makes the full-screen image draw nothing visible.
		collector.color = Color.clear;
		collector.raycastTarget = false;
		DragInput dragInput = input.AddComponent<DragInput>();
		dragInput.forwardControl = input.AddComponent<ForwardDragControl>();
		dragInput.reverseControl = input.AddComponent<ReverseDragControl>();

		view("Prefabs/ScreenClearMessage", canvas.transform);
	}

	static GameObject svg(string name, Transform parent, string asset)
	{
		GameObject go = make(name, parent);
		go.AddComponent<SVGRenderer>().vectorGraphics = blank(asset);
		return go;
	}

	static SVGAsset blank(string name)
	{
		// The asset carries only a name and no graphic content.
		return new SVGAsset { name = name };
	}
}

/*
 * Lays out one horizontal section of the level map and draws its dotted path. Sections are chained
 * edge to edge by their left and right edge transforms, and the same edges decide whether the
 * section must stay active on screen. Dots are regenerated along the main and offshoot splines,
 * and a path revealer is then set up over them. Level lookups answer only for levels inside the
 * section's inclusive range, and otherwise defer to the attached level button controller.
 */
using System;
using UnityEngine;

public sealed class MapSection : MonoBehaviour {
	public LevelButtonController mapLevels;
	public int sectionIndex;
	public int startLevel;
	public int endLevel;
	
	// these will be different for different maps
	public Transform leftEdge;
	public Transform leftEdgeForSnapping;
	public Transform rightEdge;
	public Transform rightEdgeForSnapping;

	public string mapID = "main";

	public Color backgroundCameraColor = Color.black;

	public GameObject pathNodeTemplate;
	public Transform pathSVGParent;
	public SplinePath pathGenerator;

	public Transform offshootSVGParent;
	public SplinePath offshootPathGenerator;

	/// <summary>
	/// World distance between dots along a spline; generatePath raises anything below 0.0001 to
	/// 0.0001 so its loop always advances.
	/// </summary>
	public float dotDistance = 1.0f;
	public bool alwaysBeRedrawingPath;

	/// <summary>
	/// Compares case-insensitively, so "Main" and "MAIN" count as main, while any other non-null id
	/// such as "event1" does not.
	/// </summary>
	public bool isMainMap() {
		// a missing map id counts as the main map
		if (mapID == null) {
			return true;
		} else if (!mapID.Equals("main", StringComparison.OrdinalIgnoreCase)) {
			return false;
		}

		return true;
	}

	public void bootstrap() {
		// Only sections that carry a culling controller on the same object do anything here.
		MapRenderCullingController cullingController = gameObject.GetComponent<MapRenderCullingController>();
		if (cullingController == null) {
			return;
		}

		cullingController.elevateText();
	}

	/// <summary>
	/// Rebuilds both paths; each one is skipped on its own if its generator, its dot parent or the
	/// dot template is missing.
	/// </summary>
	public void drawPath() {
		generatePath(this.pathGenerator, this.pathSVGParent);
		generatePath(this.offshootPathGenerator, this.offshootSVGParent);
	}

	/// <summary>
	/// Pairs the n-th level button with the n-th path node; once the nodes run out, the remaining
	/// buttons are passed over without moving anything.
	/// </summary>
	public void layoutPathNodesAutomatically() {
		int index = 0;
		foreach(Transform levelButton in mapLevels.transform) {
			if(pathGenerator.transform.childCount > index) {
				// the path generator has a container with nodes as children
				pathGenerator.transform.GetChild(index).position = levelButton.position;
				index++;
			}
		}
	}

	void generatePath(SplinePath splineGenerator, Transform SVGParent) {
		if (splineGenerator == null) {
			return;
		}

		if (pathNodeTemplate == null) {
			return;
		}
		if (SVGParent == null) {
			return;
		}

		if (dotDistance < 0.0001f) {
			dotDistance = 0.0001f;
		}

		// Old dots are removed first, so redrawing never stacks a second set on top of the first.
		SVGParent.DestroyChildren(true);
		// Dots sit at 0, d, 2d, … while below curveLength; with length 5 and spacing 1 that gives
		// five dots at 0 to 4, with none at the very end.
		for (float f = 0; f < splineGenerator.curveLength; f += dotDistance) {
			var clone = Instantiate(pathNodeTemplate, SVGParent, false) as GameObject;
			var position = splineGenerator.pointOnCurveAtDistance(f);
			clone.transform.position = position;

			// Each dot faces a point 0.1 further along the curve, which lines it up with the
			// path's direction.
			var ahead = splineGenerator.pointOnCurveAtDistance(f + 0.1f);
			clone.transform.LookAt (ahead);

			clone.GetComponent<RectTransform>().ForceUpdateRectTransforms();
		}

		// The revealer is added only once and is set up after every dot exists, so it sees the
		// full new set.
		if (SVGParent.GetComponent<MapPathRevealer>() == null) {
			SVGParent.gameObject.AddComponent<MapPathRevealer>();
		}
		SVGParent.GetComponent<MapPathRevealer>().Setup(this);
	}

	public LevelButton buttonForLevel(int levelNumber) {
		if(sectionContainsLevel(levelNumber)) {
			return mapLevels.buttonForLevel(levelNumber);
		}

		return null;
	}

	public NarrativeMapButton buttonForNarrative(int levelNumber) {
		// Also accepts the level just before startLevel, so with a range of 11–20 a narrative
		// placed after level 10 resolves here.
		if (sectionContainsLevel(levelNumber) || sectionContainsLevel(levelNumber + 1)) {
			return mapLevels.buttonForNarrative(levelNumber);
		}

		return null;
	}

	public bool sectionContainsLevel(int levelNumber) {
		// Both ends are inclusive: with 11–20, levels 11 and 20 are contained but 10 and 21 are
		// not.
		if (levelNumber < startLevel || levelNumber > endLevel) {
			return false;
		}

		return true;
	}

	// note: these positions are set at runtime after layout
	public void moveRightEdgeTo(Vector3 position) {
		// Keeps the edge's offset from the section origin on every axis: origin at x 0 with the
		// right edge at 10, moved to 25, puts the origin at 15.
		var diff = rightEdge.position - transform.position;
		var newPosition = position - diff;
		transform.position = newPosition;
	}

	public void moveLeftEdgeTo(Vector3 position) {
		var diff = leftEdge.position - transform.position;
		var newPosition = position - diff;
		transform.position = newPosition;
	}

	public void moveToTheLeftOf(MapSection sectionToMyRight) {
		Vector3 newPosition = sectionToMyRight.transform.position;
		newPosition.x -= (sectionToMyRight.transform.position.x - sectionToMyRight.leftEdge.position.x);
		// Only x changes, and y and z come from the neighbour. The result is the neighbour's left
		// edge minus our right-edge offset, so our right edge touches its left edge.
		newPosition.x -= (rightEdge.position.x - transform.position.x);

		this.transform.position = newPosition;
	}

	public void moveToTheRightOf(MapSection sectionToMyLeft) {
		Vector3 newPosition = sectionToMyLeft.transform.position;
		newPosition.x += (sectionToMyLeft.rightEdge.position.x - sectionToMyLeft.transform.position.x);
		// Result is the neighbour's right edge plus our origin-to-left-edge offset, so our left
		// edge lands on its right edge.
		newPosition.x += (transform.position.x - leftEdge.position.x);

		this.transform.position = newPosition;
	}

	// current position of the map section
	public bool needsToStayActive(float screenWidth, float offscreenBufferDistance) {
		// Assumes the screen is centred on world x 0: width 10 and buffer 2 give ±7, so the
		// section stays active unless its left edge is past 7 or its right edge is before -7.
		float maxDistance = (screenWidth / 2) + offscreenBufferDistance;

		if (leftEdge.position.x > maxDistance) {
			return false;
		}
		if (rightEdge.position.x < -maxDistance) {
			return false;
		}

		return true;
	}

	public bool needsSectionToLeft(float screenWidth, float offscreenBufferDistance) {
		float maxDistance = (screenWidth / 2) + offscreenBufferDistance;
		// True while the left edge is within the buffered screen, meaning empty space would show
		// unless a section is added on that side.
		if (leftEdge.position.x >= -maxDistance) {
			return true;
		}
		return false;
	}


	public bool needsSectionToRight(float screenWidth, float offscreenBufferDistance) {
		float maxDistance = (screenWidth / 2) + offscreenBufferDistance;
		if (rightEdge.position.x <= maxDistance) {
			return true;
		}
		return false;
	}
}

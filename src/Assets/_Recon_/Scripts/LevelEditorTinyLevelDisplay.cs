/*
 * Draws a small thumbnail of a level in the editor as a seven-column grid of colored cells, one
 * per block, and handles dragging and tapping it. It tracks myLevelID, the ID the slot stands for;
 * displayID, the label text; contentLevelID, the level whose blocks are drawn; and
 * revisionSourceID, whose revisions are listed. setLevel only marks the grid as needing
 * generation, while generateLevelDisplay builds it, with cells pooled between rebuilds. Drags and
 * taps go through the shared LevelEditorTinyLevelDragIcon singleton, which holds the drag source
 * and destination; a finished drop or a tap is reported up the hierarchy by message.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;

sealed public class LevelEditorTinyLevelDisplay : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	const int columnCount = 7;

	public Text levelLabel;
	public Text revisionsLabel;
	public RectTransform gridRect;
	public Image cellTemplate;
	public Graphic raycastGraphic;
	public GameObject highlight;

	/// <summary>
	/// Set by setLevel when there is content to draw and cleared by generateLevelDisplay.
	/// </summary>
	public bool needsGeneration { get; private set; }

	string myLevelID;
	string displayID;
	string contentLevelID;
	/// <summary>
	/// When non-null, revisions of this ID fill revisionsLabel, and an update to any level sharing
	/// its base components refreshes this display.
	/// </summary>
	string revisionSourceID;
	LevelMeta contentLevel;
	/// <summary>
	/// Set at drag start and cleared on pointer down, so a pointer up counts as a tap only when no
	/// drag began in between.
	/// </summary>
	bool didDrag;

	List<Image> activeCells = new List<Image>();
	/// <summary>
	/// Hidden cells waiting for reuse; activeCells holds the ones shown now.
	/// </summary>
	Queue<Image> cellPool = new Queue<Image>();

	public string levelID()
	{
		return myLevelID;
	}

	public bool isEmpty()
	{
		return contentLevel == null;
	}

	public void setLevel(string levelID, bool showRevisions)
	{
		myLevelID = levelID;
		displayID = levelID;
		contentLevelID = levelID;
		revisionSourceID = showRevisions ? levelID : null;
		loadContent();
		clearCells();
		// Only a level that exists gets a pending grid; the old cells were just cleared either
		// way.
		needsGeneration = contentLevel != null;
		updateLabels();
	}

	public void setLevelImmediate(string levelID, bool showRevisions)
	{
		setLevel(levelID, showRevisions);
		generateLevelDisplay();
	}

	public void overrideID(string newID)
	{
		// Changes only the ID and label; the drawn content and revision source stay as they were.
		myLevelID = newID;
		displayID = newID;
		updateLabels();
	}

	public void fakeLevelRev(string revisionsOfLevelID, string asLevelID)
	{
		// Lists another level's revisions and shows asLevelID as the label without changing what
		// is drawn or myLevelID.
		revisionSourceID = revisionsOfLevelID;
		displayID = asLevelID;
		updateLabels();
	}

	public void showAs(LevelEditorTinyLevelDisplay other, string asLevelID)
	{
		// Shares the other display's level object instead of loading it again; with no asLevelID
		// it takes over all the other's IDs, otherwise it stands as asLevelID with no revisions
		// listed. The grid is then built at once.
		contentLevelID = other.contentLevelID;
		contentLevel = other.contentLevel;
		if (asLevelID == null)
		{
			myLevelID = other.myLevelID;
			displayID = other.displayID;
			revisionSourceID = other.revisionSourceID;
		}
		else
		{
			myLevelID = asLevelID;
			displayID = asLevelID;
			revisionSourceID = null;
		}
		updateLabels();
		generateLevelDisplay();
	}

	public void setRaycastTarget(bool isTarget)
	{
		if (raycastGraphic != null)
		{
			raycastGraphic.raycastTarget = isTarget;
		}
		// Turning raycasting off also drops the highlight, so a display that no longer takes
		// pointer input cannot stay lit.
		if (!isTarget)
		{
			setHighlighted(false);
		}
	}

	public void setHighlighted(bool isHighlighted)
	{
		if (highlight != null)
		{
			highlight.SetActive(isHighlighted);
		}
	}

	public void levelWithIDDidUpdate(string levelID)
	{
		// Nothing is redrawn for an empty update ID or when no content ID has been set.
		if (string.IsNullOrEmpty(levelID) || contentLevelID == null)
		{
			return;
		}
		// An update matches if it names the drawn level or this slot's ID, or, when revisions are
		// listed, any level whose base components match the revision source's.
		string updatedBase = LevelController.baseComponentsOfID(levelID);
		bool showsIt = string.Equals(levelID, contentLevelID, System.StringComparison.OrdinalIgnoreCase)
			|| string.Equals(levelID, myLevelID, System.StringComparison.OrdinalIgnoreCase)
			|| (revisionSourceID != null && string.Equals(updatedBase, LevelController.baseComponentsOfID(revisionSourceID), System.StringComparison.OrdinalIgnoreCase));
		if (!showsIt)
		{
			return;
		}
		loadContent();
		updateLabels();
		generateLevelDisplay();
	}

	public bool isOnScreen(Camera theCamera)
	{
		RectTransform myRect = transform as RectTransform;
		if (myRect == null)
		{
			return false;
		}
		// Builds a bounding box from the four world corners mapped to the screen and tests it
		// against the screen, so a display that is only partly visible still counts as on screen.
		// With no camera the world corners are used as screen points directly.
		Vector3[] corners = new Vector3[4];
		myRect.GetWorldCorners(corners);
		float minX = float.MaxValue;
		float minY = float.MaxValue;
		float maxX = float.MinValue;
		float maxY = float.MinValue;
		for (int i = 0; i < corners.Length; i++)
		{
			Vector3 point = theCamera != null ? theCamera.WorldToScreenPoint(corners[i]) : corners[i];
			minX = Mathf.Min(minX, point.x);
			minY = Mathf.Min(minY, point.y);
			maxX = Mathf.Max(maxX, point.x);
			maxY = Mathf.Max(maxY, point.y);
		}
		return maxX >= 0 && minX <= Screen.width && maxY >= 0 && minY <= Screen.height;
	}

	public void generateLevelDisplay()
	{
		needsGeneration = false;
		clearCells();
		if (contentLevel == null)
		{
			return;
		}

		ProceduralLevelFactory factory = SingletonMono<LevelEditorController>.instance.factory;
		List<List<BlockMeta>> rows = new List<List<BlockMeta>>();
		// rowsToStar(3) caps how many rows are gathered; zero or less means no cap, so every row
		// of every set is gathered.
		int rowsNeeded = contentLevel.rowsToStar(3);
		for (int i = 0; i < contentLevel.levelSets.Count; i++)
		{
			// An entry may list several set IDs separated by commas, and an empty ID adds one
			// blank row; e.g. "a,,b" gives a's rows, one blank row, then b's rows.
			string[] setIDs = contentLevel.levelSets[i].Split(',');
			for (int s = 0; s < setIDs.Length; s++)
			{
				if (rowsNeeded > 0 && rows.Count >= rowsNeeded)
				{
					break;
				}
				if (string.IsNullOrEmpty(setIDs[s]))
				{
					rows.Add(null);
					continue;
				}
				int setRows = factory.rowsInLevelSet(setIDs[s]);
				for (int r = 0; r < setRows; r++)
				{
					if (rowsNeeded > 0 && rows.Count >= rowsNeeded)
					{
						break;
					}
					LevelRowMeta row = factory.rowForLevel(setIDs[s], r);
					// A missing row becomes a blank; the second argument is true only for the very
					// first row gathered.
					rows.Add(row == null ? null : factory.buildRowMeta(row, rows.Count == 0));
				}
			}
		}

		if (rows.Count == 0)
		{
			return;
		}

		Rect area = gridRect.rect;
		// Cells are square and sized so 7 columns fit the width and every row fits the height;
		// e.g. a 140 by 100 area with 20 rows gives min(20, 5) = 5.
		float cellSize = Mathf.Min(area.width / columnCount, area.height / rows.Count);
		for (int r = 0; r < rows.Count; r++)
		{
			if (rows[r] == null)
			{
				continue;
			}
			for (int b = 0; b < rows[r].Count; b++)
			{
				BlockMeta block = rows[r][b];
				Color blockColor;
				// Blocks whose type has no color, which is none and eEmpty, get no cell.
				if (!colorForBlock(block.blockTypeForDisplay(), out blockColor))
				{
					continue;
				}
				Image cell = nextCell();
				cell.color = blockColor;
				RectTransform cellRect = cell.rectTransform;
				cellRect.sizeDelta = new Vector2(cellSize, cellSize);
				// positionIndex is shifted by 3, the integer half of 7, so a positionIndex of 0
				// lands in column 3; row r sits r cell heights from the anchor.
				cellRect.anchoredPosition = new Vector2((block.positionIndex + columnCount / 2) * cellSize, r * cellSize);
			}
		}
	}

	void loadContent()
	{
		LevelController levels = SingletonMono<LevelController>.instance;
		contentLevel = null;
		// contentLevel is cleared first, so an empty or unknown ID leaves the display with nothing
		// to draw.
		if (!string.IsNullOrEmpty(contentLevelID) && levels.levelWithNameExists(contentLevelID))
		{
			contentLevel = levels.levelWithName(contentLevelID);
		}
	}

	void updateLabels()
	{
		if (levelLabel != null)
		{
			levelLabel.text = displayID ?? string.Empty;
		}
		if (revisionsLabel == null)
		{
			return;
		}
		revisionsLabel.text = string.Empty;
		if (revisionSourceID == null)
		{
			return;
		}
		List<string> revisions = LevelController.existingRevisionsForLevel(revisionSourceID);
		// Starts at index 1, so the first entry of the revision list is skipped; the rest are
		// joined with no separator.
		for (int i = 1; i < revisions.Count; i++)
		{
			revisionsLabel.text += revisions[i];
		}
	}

	void clearCells()
	{
		for (int i = 0; i < activeCells.Count; i++)
		{
			activeCells[i].gameObject.SetActive(false);
			cellPool.Enqueue(activeCells[i]);
		}
		activeCells.Clear();
		// The template is kept hidden; only its clones are drawn as cells.
		if (cellTemplate != null)
		{
			cellTemplate.gameObject.SetActive(false);
		}
	}

	Image nextCell()
	{
		// New cells are cloned under gridRect and made non-raycast so they do not catch pointer
		// events meant for the display.
		Image cell = cellPool.Count > 0 ? cellPool.Dequeue() : Instantiate(cellTemplate, gridRect, false);
		cell.raycastTarget = false;
		cell.gameObject.SetActive(true);
		activeCells.Add(cell);
		return cell;
	}

	/// <summary>
	/// Maps each block type to a thumbnail color and returns false only for none and eEmpty; any
	/// type not listed falls back to white.
	/// </summary>
	static bool colorForBlock(BlockType blockType, out Color blockColor)
	{
		switch (blockType)
		{
			case BlockType.none:
			case BlockType.eEmpty:
				blockColor = Color.clear;
				return false;
			case BlockType.square:
			case BlockType.angle:
			case BlockType.angleSmall:
			case BlockType.angleEdge:
			case BlockType.edge:
				blockColor = new Color(0.8f, 0.8f, 0.8f);
				return true;
			case BlockType.squareHard:
			case BlockType.armouredAngle:
			case BlockType.armouredSquareOneSide:
			case BlockType.armouredSquareTwoSides:
				blockColor = new Color(0.55f, 0.55f, 0.55f);
				return true;
			case BlockType.squareVeryHard:
			case BlockType.unbreakable:
			case BlockType.anchor:
			case BlockType.boulder:
			case BlockType.boulderRolling:
				blockColor = new Color(0.3f, 0.3f, 0.3f);
				return true;
			case BlockType.ballCrate:
			case BlockType.goldBallCrate:
			case BlockType.giftCrate:
			case BlockType.rareDropCrate:
				blockColor = Color.yellow;
				return true;
			case BlockType.bombHorizontal:
			case BlockType.bombVertical:
			case BlockType.bombSquare:
				blockColor = Color.red;
				return true;
			case BlockType.ooze:
			case BlockType.blobGreen:
			case BlockType.jelly:
				blockColor = Color.green;
				return true;
			case BlockType.iceLeftRight:
			case BlockType.iceRolling:
				blockColor = new Color(0.6f, 0.85f, 1f);
				return true;
			case BlockType.pinata:
				blockColor = Color.magenta;
				return true;
			case BlockType.pineapple:
				blockColor = new Color(1f, 0.6f, 0f);
				return true;
			case BlockType.gem:
			case BlockType.diamond:
			case BlockType.star:
				blockColor = Color.cyan;
				return true;
			case BlockType.painting:
				blockColor = Color.blue;
				return true;
			default:
				blockColor = Color.white;
				return true;
		}
	}

	bool canInteract()
	{
		// With no raycast graphic the display always takes input; otherwise it follows that
		// graphic's raycastTarget.
		return raycastGraphic == null || raycastGraphic.raycastTarget;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (!canInteract())
		{
			return;
		}
		didDrag = true;
		SingletonMono<LevelEditorTinyLevelDragIcon>.instance.beginDrag(this, eventData.position);
	}

	public void OnDrag(PointerEventData eventData)
	{
		LevelEditorTinyLevelDragIcon dragIcon = SingletonMono<LevelEditorTinyLevelDragIcon>.instance;
		if (dragIcon.dragSource != this)
		{
			return;
		}
		dragIcon.moveTo(eventData.position);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		LevelEditorTinyLevelDragIcon dragIcon = SingletonMono<LevelEditorTinyLevelDragIcon>.instance;
		if (dragIcon.dragSource != this)
		{
			return;
		}
		// A drop counts only on another display: isDragging is cleared and
		// tinyDisplayDragDidComplete is sent up, with no cleanup on this path; a drop on nothing
		// or on itself cleans the icon up.
		if (dragIcon.dragDestination != null && dragIcon.dragDestination != this)
		{
			dragIcon.isDragging = false;
			SendMessageUpwards("tinyDisplayDragDidComplete", SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			dragIcon.cleanup();
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		LevelEditorTinyLevelDragIcon dragIcon = SingletonMono<LevelEditorTinyLevelDragIcon>.instance;
		// Only another interactable display can become the destination, and only while a drag is
		// in progress.
		if (!dragIcon.isDragging || dragIcon.dragSource == this || !canInteract())
		{
			return;
		}
		dragIcon.dragDestination = this;
		setHighlighted(true);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		setHighlighted(false);
		LevelEditorTinyLevelDragIcon dragIcon = SingletonMono<LevelEditorTinyLevelDragIcon>.instance;
		// Leaving a display clears the destination only when this display was the current one.
		if (dragIcon.isDragging && dragIcon.dragDestination == this)
		{
			dragIcon.dragDestination = null;
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		didDrag = false;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		// A tap opens the popup only when no drag happened, the display is interactable and it
		// sits under a LevelDragScroller; it is recorded as the drag icon's source before the
		// message is sent.
		if (didDrag || !canInteract() || GetComponentInParent<LevelDragScroller>() == null)
		{
			return;
		}
		SingletonMono<LevelEditorTinyLevelDragIcon>.instance.dragSource = this;
		SendMessageUpwards("showLevelSelectPopup", SendMessageOptions.DontRequireReceiver);
	}
}

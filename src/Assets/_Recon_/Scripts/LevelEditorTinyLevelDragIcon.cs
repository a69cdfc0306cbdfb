/*
 * Runs the single floating drag icon for the level editor. beginDrag records the source display,
 * mirrors it into the preview and puts the icon under the pointer. moveTo keeps it there in
 * parent-local space. cleanup clears the destination highlight and the drag state.
 */
using UnityEngine;

sealed public class LevelEditorTinyLevelDragIcon : SingletonMono<LevelEditorTinyLevelDragIcon>
{
	public LevelEditorTinyLevelDisplay preview;
	public LevelEditorTinyLevelDisplay dragSource;
	public LevelEditorTinyLevelDisplay dragDestination;
	public bool isDragging;
	RectTransform parentRect;

	public void beginDrag(LevelEditorTinyLevelDisplay source, Vector2 screenPoint)
	{
		dragSource = source;
		dragDestination = null;
		isDragging = true;
		if (preview != null)
		{
			preview.setRaycastTarget(false);
			preview.showAs(source, null);
		}
		moveTo(screenPoint);
	}

	public void moveTo(Vector2 screenPoint)
	{
		if (parentRect == null)
		{
			// The parent RectTransform is looked up on the first move and cached for every later
			// one.
			parentRect = transform.parent.GetComponent<RectTransform>();
		}
		Vector2 localPoint;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, screenPoint, LevelEditorController.snapCam(), out localPoint);
		transform.localPosition = localPoint;
	}

	public void cleanup()
	{
		if (dragDestination != null)
		{
			dragDestination.setHighlighted(false);
		}
		// The icon is not deactivated; it is moved 5000 units below the world origin instead.
		transform.position = Vector3.down * 5000.0f;
		isDragging = false;
		dragSource = null;
		dragDestination = null;
	}
}

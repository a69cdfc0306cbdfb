/*
 * A floating text popup that shows a pickup label at a UI position, plays its animation and
 * returns itself to the LootPickupNotes pool when the animation completes. A treasure type is
 * shown as "+" followed by the localized string keyed by the type name.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LootNote : MonoBehaviour
{
	public Text theLabel;

	public SimpleAnimator myMover;

	public void floatFrom(Vector3 uiPosition, BlockTreasureType treasureType)
	{
		floatFrom(uiPosition, "+" + labelForType(treasureType));
	}

	public void floatFrom(Vector3 uiPosition, string content)
	{
		uiPosition.z = 0f;
		base.transform.position = uiPosition;
		base.gameObject.SetActive(true);
		theLabel.text = content;
		myMover.moveToFront();
		myMover.restartAnimation(true, didComplete);
	}

	private void didComplete()
	{
		LootPickupNotes.returnNoteToPool(this);
	}

	private string labelForType(BlockTreasureType treasureType)
	{
		string key = $"lootpickup_{treasureType}";
		return LocalizationController.stringForKey(key);
	}
}

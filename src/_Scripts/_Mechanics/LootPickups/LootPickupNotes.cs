/*
 * Keeps a queue of reusable loot notes and floats one up at the screen spot of a world position,
 * unless the current level is already complete. The scene's firstNote seeds the pool at Start and
 * is also the template cloned under the same parent whenever the queue is empty. Notes go back
 * into the queue through returnNoteToPool when their animation ends.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class LootPickupNotes : SingletonMono<LootPickupNotes>
{
	public LootNote firstNote;

	private Queue<LootNote> notePool = new Queue<LootNote>();

	public void Start()
	{
		returnNoteToPool(firstNote);
	}

	public static void showNote(string content, Vector3 worldPosition)
	{
		if (!SingletonMono<PlaytimeOverseer>.instance.levelIsComplete)
		{
			LootNote lootNote = SingletonMono<LootPickupNotes>.instance.nextNote();
			lootNote.floatFrom(SingletonMono<MenuController>.instance.uiPositionForWorldPosition(worldPosition), content);
		}
	}

	public static void showNote(BlockTreasureType treasure, Vector3 worldPosition)
	{
		if (!SingletonMono<PlaytimeOverseer>.instance.levelIsComplete)
		{
			LootNote lootNote = SingletonMono<LootPickupNotes>.instance.nextNote();
			lootNote.floatFrom(SingletonMono<MenuController>.instance.uiPositionForWorldPosition(worldPosition), treasure);
		}
	}

	public static void returnNoteToPool(LootNote theNote)
	{
		theNote.gameObject.SetActive(false);
		SingletonMono<LootPickupNotes>.instance.notePool.Enqueue(theNote);
	}

	private LootNote nextNote()
	{
		if (notePool.Count > 0)
		{
			return notePool.Dequeue();
		}
		GameObject gameObject = Object.Instantiate(firstNote.gameObject, firstNote.transform.parent);
		return gameObject.GetComponent<LootNote>();
	}
}

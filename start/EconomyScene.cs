using UnityEngine;
using UnityEngine.UI;

// The boot scene's objects for the gifts, chests, crafting and shop, under their own root (made inactive by BootScene, activated with it):
// the loot pickup notes that float up on the menu canvas where a treasure is picked up in a level.
public static class EconomyScene
{
	public static void build(GameObject root, Transform menu)
	{
		LootPickupNotes lootPickupNotes = SceneObjects.make("LootPickupNotes", menu, true).AddComponent<LootPickupNotes>();

		GameObject note = SceneObjects.make("LootNote", lootPickupNotes.transform, true);
		((RectTransform)note.transform).sizeDelta = new Vector2(400f, 100f);
		LootNote lootNote = note.AddComponent<LootNote>();
		lootNote.theLabel = note.AddComponent<Text>();
		lootNote.myMover = note.AddComponent<SimpleAnimator>();
		lootNote.myMover.duration = 1f;
		lootPickupNotes.firstNote = lootNote;
	}
}

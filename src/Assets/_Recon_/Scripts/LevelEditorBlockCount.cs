/*
 * Keeps a block count set through reset, shows it on a label and returns it from countValue.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class LevelEditorBlockCount : MonoBehaviour {
	public Text blockCountLabel;
	int blockCount;

	public int countValue() {
		return blockCount;
	}

	public void reset(int blocks) {
		blockCount = blocks;
		blockCountLabel.text = blocks.ToString();
	}
}

/*
 * Shows the objects of each outfit a character currently wears and drives matching animator
 * layers. Adding or removing an outfit updates the worn list and sets the optional named layer's
 * weight to 1 or 0. updateActiveOutfits then switches each configured object on if its outfit is
 * worn and off otherwise. raisedLayers remembers which layers were raised so that removeAllOutfits
 * can lower them all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class AnimationPiffleActivateObjects : MonoBehaviour
{
	[Serializable]
	public sealed class OutfitObjects
	{
		public CharacterOutfit outfit;

		public GameObject[] objects;
	}

	public Animator piffleAnimator;

	public OutfitObjects[] outfits;

	private readonly List<CharacterOutfit> currentOutfits = new List<CharacterOutfit>();

	private readonly List<string> raisedLayers = new List<string>();

	public void addToCurrentOutfits(CharacterOutfit outfit, string overrideLayer = null)
	{
		if (!currentOutfits.Contains(outfit))
		{
			currentOutfits.Add(outfit);
		}
		setLayerWeight(overrideLayer, 1f);
		updateActiveOutfits();
	}

	public void removeOutfit(CharacterOutfit outfit, string overrideLayer = null)
	{
		currentOutfits.Remove(outfit);
		setLayerWeight(overrideLayer, 0f);
		updateActiveOutfits();
	}

	public void removeAllOutfits()
	{
		currentOutfits.Clear();
		// Copied to an array first because lowering a layer removes it from raisedLayers during
		// the loop.
		string[] layers = raisedLayers.ToArray();
		for (int i = 0; i < layers.Length; i++)
		{
			setLayerWeight(layers[i], 0f);
		}
		updateActiveOutfits();
	}

	public void updateActiveOutfits()
	{
		if (outfits == null)
		{
			return;
		}
		for (int i = 0; i < outfits.Length; i++)
		{
			if (outfits[i] == null || outfits[i].objects == null)
			{
				continue;
			}
			// An object listed under several outfits ends in the state of the last entry checked.
			bool isWorn = currentOutfits.Contains(outfits[i].outfit);
			for (int j = 0; j < outfits[i].objects.Length; j++)
			{
				if (outfits[i].objects[j] != null)
				{
					outfits[i].objects[j].SetActive(isWorn);
				}
			}
		}
	}

	private void setLayerWeight(string layerName, float weight)
	{
		if (string.IsNullOrEmpty(layerName))
		{
			return;
		}
		if (weight > 0f)
		{
			if (!raisedLayers.Contains(layerName))
			{
				raisedLayers.Add(layerName);
			}
		}
		else
		{
			raisedLayers.Remove(layerName);
		}
		// Falls back to an Animator on the same object when none is assigned; unknown layer names
		// give index -1 and are skipped.
		if (piffleAnimator == null)
		{
			piffleAnimator = GetComponent<Animator>();
		}
		if (piffleAnimator == null)
		{
			return;
		}
		int layerIndex = piffleAnimator.GetLayerIndex(layerName);
		if (layerIndex >= 0)
		{
			piffleAnimator.SetLayerWeight(layerIndex, weight);
		}
	}
}

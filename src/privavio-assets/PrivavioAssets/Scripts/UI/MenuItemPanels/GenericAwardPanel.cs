/*
 * Award popup showing either a given SVG icon or, when none is given, an icon found by name
 * together with a coin burst. setPanelContext reads the dictionary entries and chooses the box
 * art; after the move-in animation the panel accepts taps and, after timeForPanel, sends coins to
 * the display. A tap closes it, sending any coins first, then reversing the animation and popping
 * the UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GenericAwardPanel : AwardPanelBase {
	bool isAwardingCoins = false;

	public float timeForPanel = 2f;
	float openedTime = 0.0f;
	
	public SVGImporter.SVGAsset[] svgIconAssets;
	public SVGImporter.SVGImage icon;

	public Box[] Boxes;
	public SimpleAnimationSVGUISwap SVGSwapper;

	public AwardCoinExplosion coinExploder;

	[Serializable]
	public class Box {
		public BoxType boxType;
		public SVGImporter.SVGAsset openBoxAsset;
		public SVGImporter.SVGAsset closedBoxAsset;
	}

	public override void setPanelContext(object context) {
		base.setPanelContext(context);

		var data = context as Dictionary<string, object>;
		
		// The "iconSvg" and "boxType" keys must exist even when unused, since the dictionary
		// indexer throws on a missing key.
		var iconSvg = data["iconSvg"] as SVGImporter.SVGAsset;
		if (iconSvg != null) {
			icon.vectorGraphics = iconSvg;
			isAwardingCoins = false;
		} else {
			string iconKey = data["iconName"] as string;
			setIconFromName (iconKey);
			// Coin mode is chosen solely by the absence of an SVG icon.
			isAwardingCoins = true;
		}
		
		BoxType boxType = (BoxType)data["boxType"];
		setBoxFromName (boxType);

		if (isAwardingCoins) {
			coinExploder.prepareCoinExplosion (amount);
		}
	}

	public override void panelDidMoveIn() {
		canClose = false;
		openedTime = Time.timeSinceLevelLoad;
		moveInAnimation.goForward(moveInAnimationFinished);
	}
	
	private void moveInAnimationFinished() {
		canClose = true;
		AnimationHelper.playAfterDelay(this, timeForPanel, () => {
			if (isAwardingCoins) {
				coinExploder.lerpCoinsToDisplay(() => maybeDontMoveOut());
			}
			else {
				maybeDontMoveOut();
			}
		});
	}
	
	public override void panelDidTap() {
		float timeSinceOpened = Time.timeSinceLevelLoad - openedTime;
		// Taps count once the move-in has finished or timeForPanel has passed since opening.
		if (canClose || timeSinceOpened > timeForPanel) {
			if (isAwardingCoins) {
				AnimationHelper.playAfterDelay(this, .05f, () => coinExploder.lerpCoinsToDisplay(() => moveOut()));
			}
			else {
				moveOut();
			}
		}
	}

	private void maybeDontMoveOut() {
		canClose = true;
	}

	private void moveOut() {
		moveInAnimation.goReverse(() => {
			MenuController.popUI();
		});
	}
	
	public void setIconFromName(string itemName) {
		var lowerCaseItemName = itemName.ToLower();
		
		for (int p = 0; p < svgIconAssets.Length; p++) {
			// Matches asset names case-insensitively; with no match the icon is left as it was.
			if (svgIconAssets[p].name.ToLower() == lowerCaseItemName) {
				icon.vectorGraphics = svgIconAssets[p];
				return;
			}
		}
	}
	
	public void setBoxFromName(BoxType thisBoxType) {
		for (int i = 0; i < Boxes.Length; i++) {
			// Uses the first box of the given type; with none, the swapper keeps its current art.
			if (Boxes[i].boxType == thisBoxType) {
				SVGSwapper.defaultSVGImage = Boxes[i].closedBoxAsset;
				SVGSwapper.swapSVGImage = Boxes[i].openBoxAsset;
				return;
			}
		}
	}
}

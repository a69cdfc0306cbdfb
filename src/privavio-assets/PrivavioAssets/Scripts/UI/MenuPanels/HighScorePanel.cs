/*
 * Share popup for a score. showHighScoreShare runs the completion at once when the popup is
 * disabled by environment flag, otherwise it opens the panel with score, level and completion as
 * context. On showing, it picks a share image from a shuffle bag while avoiding the one saved as
 * last seen, then takes a screenshot through ShareCamera and either animates in or closes if the
 * capture failed. The completion runs when the panel moves out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using SVGImporter;

public class HighScorePanel : MonoBehaviour {
	public SVGImage shareImage;
	public Text scoreLabel;
	public Text levelLabel;
	public SimpleAnimator animator;
	public GameObject whiteThing;
	public GameObject highScore;
	public GameObject goodScore;
	Action completion;
	int levelNumber;

	public List<string> tweetKeys = new List<string>();
	public List<SVGAsset> svgs = new List<SVGAsset>();

	int scoreToShow = 33333;
	bool hasBooted = false;
	ShuffleBag<SVGAsset> assetBag = new ShuffleBag<SVGAsset>();
	/// <summary>
	/// Replaced by the saved value the first time boot runs.
	/// </summary>
	string lastSeen = "none";
	SVGAsset svgToShow;

	public static void showHighScoreShare(int score, int levelNumber, Action completion = null) {
		if (!EnvironmentController.boolForKey("enable high score share popup")) {
			if (completion != null) {
				completion();
			}
			return;
		}
		var data = new Dictionary<string, object>();
		data["action"] = completion;
		data["score"] = score;
		data["levelNumber"] = levelNumber;
		MenuController.showUI("HighScorePanel", data);
	}
	
	public void setPanelContext (object context) {
		boot ();
		var data = context as Dictionary<string, object>;
		// The context needs all three keys, with score and levelNumber as boxed ints.
		completion = data["action"] as Action;
		scoreToShow = (int)data["score"];
		levelNumber = (int)data["levelNumber"];
		
		highScore.SetActive(false);
		goodScore.SetActive(true);
	}
	
	void boot() {
		// Runs once, so the bag is filled from svgs only at the first showing.
		if (hasBooted) {
			return;
		}
		hasBooted = true;
		lastSeen = GameStateController.playerStringForKey("lstSnResc");
		assetBag.Clear();
		for (int i = 0; i < svgs.Count; i++) {
			assetBag.Add(svgs[i]);
		}
	}
	
	void saveState() {
		GameStateController.setPlayerStringForKey("lstSnResc", lastSeen);
	}
	
	public void panelWillMoveIn() {
		svgToShow = assetBag.Next();
		// Up to two redraws avoid repeating the last image; the third draw is kept even if it
		// still matches, and the choice is saved at once.
		if (svgToShow.name == lastSeen) {
			svgToShow = assetBag.Next();
		}
		if (svgToShow.name == lastSeen) {
			svgToShow = assetBag.Next();
		}
		lastSeen = svgToShow.name;
		saveState();
		shareImage.vectorGraphics = svgToShow;
		animator.moveToFront();
		whiteThing.gameObject.SetActive(false);
		scoreLabel.text = scoreToShow.ToString("N0");
		// A negative level number leaves the level label empty.
		levelLabel.text = (levelNumber < 0) ? string.Empty : LocalizationController.stringForKey("menu_level_short").Replace("<1>", levelNumber.ToString());
	}
	
	public void panelDidMoveIn() {
		whiteThing.gameObject.SetActive(true);
		ShareCamera.screenShot(scoreToShow, levelNumber, svgToShow, screenShotComplete);
	}
	
	public void panelDidMoveOut() {
		if (completion != null) {
			completion();
		}
	}
	
	void screenShotComplete(bool captureSucceeded) {
		if (captureSucceeded) {
			whiteThing.gameObject.SetActive(false);
			animator.goForward();
		} else {
			MenuController.popUI();
		}
	}

	public void closeWasPressed () {
		MenuController.popUI();
	}

	public void shareWasPressed () {
		// Picks a random localized template; "<1>" takes the score and "<2>" the current level's
		// number rather than the stored levelNumber.
		string key = tweetKeys.PickRandom();
		string text = LocalizationController.stringForKey(key).Replace("<1>", scoreToShow.ToString ("N0")).Replace ("<2>", SingletonMono<PlaytimeOverseer>.instance.currentLevel().levelNumber.ToString ());
		ShareController.ShareScreenshot(text);
		closeWasPressed ();
	}

}

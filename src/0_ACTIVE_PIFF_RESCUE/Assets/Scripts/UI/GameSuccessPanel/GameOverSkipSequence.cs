/*
 * Holds a timed pause before the end-of-level result. The static entry passes the outcome and
 * delay through the menu context, and after move-in a delayed callback ends the level as a success
 * or a character death. Skip runs this at once for victories only, and a flag stops it from
 * running twice.
 */
using UnityEngine;
using System.Collections.Generic;


public sealed class GameOverSkipSequence : MonoBehaviour
{
	bool hasRunGameOverSequence;
	bool isGameOverVictory;
	float timeTillPanel;


public static void showGameOverSkipSequence(bool isVictory, float time = 3f)
{
	var contextDict = new Dictionary<string, object>();
	contextDict["isGameOverVictory"] = isVictory;
	contextDict["timeTillPanel"] = time;

	MenuController.showUI("GameOverSkipSequence", contextDict);
}

public void setPanelContext(object context)
{
	var contextDict = context as Dictionary<string, object>;
	isGameOverVictory = (bool)contextDict["isGameOverVictory"];
	// showGameOverSkipSequence boxes the delay as a float, so this unboxing cast matches; other
	// callers need both keys with exactly these types.
	timeTillPanel = (float)contextDict["timeTillPanel"];
}

public void panelDidMoveIn()
{
	hasRunGameOverSequence = false;

	AnimationHelper.playAfterDelay(this, timeTillPanel, () =>
    {
		if(!hasRunGameOverSequence)
		{
			runGameOverSequence();
		}
	});
}

public void skipPressed()
{
	if(!hasRunGameOverSequence && isGameOverVictory)
	{
		StopAllCoroutines();
		runGameOverSequence();
	}
}

void runGameOverSequence()
{
	hasRunGameOverSequence = true;
	
	if(isGameOverVictory)
	{
		SingletonMono<PlaytimeOverseer>.instance.levelSuccess();
		GameSuccessPanel.showGameSuccess(true);
	}
	else
	{
		SingletonMono<PlaytimeOverseer>.instance.characterDiedEndLevel();
	}
}


}

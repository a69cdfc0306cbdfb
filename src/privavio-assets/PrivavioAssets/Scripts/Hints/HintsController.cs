/*
 * Collects hints registered through the "defineHint" command and hands them out in shuffled order,
 * skipping hints whose minimum level exceeds the highest completed level; bootstrap must run
 * before such commands arrive.
 */
using System.Collections.Generic;
using UnityEngine;

public class HintsController : SingletonMono<HintsController> {
    public List<GameHint> gameHints = new List<GameHint>();

    ShuffleBag<GameHint> hintBag = new ShuffleBag<GameHint>(10);

    public void bootstrap() {
        CommandDispatch.dispatcher.registerFunction("defineHint",defineHint);
    }

	void defineHint(Command theCommand) {
        var item = new GameHint(theCommand);
        gameHints.Add(item);
	}

    public string nextHint(){
        // The bag is refilled from all defined hints whenever it reports empty, so hints defined
        // later join at the next refill.
        if(hintBag.Count == 0) {
            hintBag.AddRange(gameHints);
        }
        var theMax = SingletonMono<LevelController>.instance.highestLevelCompleted();

        //Grab the next one, if its invalid repeatedly grab it until we get a valid one
        var item = hintBag.Next();
        // After the first draw, at most Count more draws are tried; if that budget reaches zero an
        // empty string is returned.
        var count = hintBag.Count;
        while (!item.IsValid(theMax) && count > 0) {
        	item = hintBag.Next();
        	count--;
        }
        if (count <= 0) {
            return string.Empty;
        }
        return item.Content();
    }
}

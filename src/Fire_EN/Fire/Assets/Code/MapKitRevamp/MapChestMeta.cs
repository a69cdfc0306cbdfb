/*
 * Holds one map chest's definition (id, level, map id, coins and extra rewards) and can wipe that
 * chest's saved player state.
 */
using System;

[Serializable]
public sealed class MapChestMeta {
	public string chestID;
	public int levelNumber;
	public string mapID;
	public int coinsToAward;
    public string otherRewards;

	public MapChestMeta(Command theCommand, string mapID = "") {
		this.chestID = theCommand[1];
		this.levelNumber = theCommand.intForArg(2);
		this.mapID = mapID;
		this.coinsToAward = theCommand.intForArg(3);

        // Missing, "na" or "none" become empty, which award code treats as having no extra
        // rewards.
        otherRewards = theCommand[4];
        if(otherRewards == null || otherRewards == "na" || otherRewards == "none") {
            otherRewards = string.Empty;
        }
	}

	public MapChestMeta(string chestID, int levelNumber, string mapID, int coinsToAward, string otherRewards) {
        this.chestID = chestID;
        this.levelNumber = levelNumber;
        this.mapID = mapID;
        this.coinsToAward = coinsToAward;
        this.otherRewards = otherRewards;
    }

	public void clearState() {
        // The chest id doubles as the player-state key that records the chest as opened.
        GameStateController.removePlayerKey(chestID);
    }
}

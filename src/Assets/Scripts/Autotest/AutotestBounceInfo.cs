using UnityEngine;

public enum AutotestBounceHitPosition { unknown,sideWall,topWall,blockSide, blockTop, blockBottom, floor };

public sealed class AutotestBounceInfo
{
	public AutotestBounceHitPosition hitPosition;
	public BlockController hitBlock; //if it didn't hit a block, this is null 
	public BlockType blockType;
	public int row;
	public int column;
	public bool canDamage; // the logic to determine if it could damage the block or not.
	public float length;
	/// <summary>
	/// Stays -1 until calculatePoints runs.
	/// </summary>
	public int points = -1;

	public AutotestBounceInfo()
	{
		// Defaults to true, so a hit on a block with no CollisionDelegate counts as damaging.
		canDamage = true;
	}

    /// <summary>
    /// Example: a block with 3 hit points on row 6 gives 6. Ooze doubles that to 12, and a boom
    /// block adds half, so 12 + 6 = 18. On row 7 the same block gives 750. Rows above 7 score
    /// nothing.
    /// </summary>
    public void calculatePoints()
    {
        int pts = 0;

        //we should check if it hit a block AND the damage logic is considered.
        if (hitBlock != null && canDamage)
        {
            //if the block is hovering in the air, it's worth something less.
            if (row < 6)
            {
                pts += hitBlock.currentHitPoints;
            }

            //if the block rests on the ground, i'd say two points
            if (row == 6)
            {
                pts += hitBlock.currentHitPoints * 2;
            }

            //if it's the same row as the launcher... we'd better do whatever it takes.
            if (row == 7)
            {
                pts += hitBlock.currentHitPoints * 250;
            }

            //if the block is an oozeblocker, we'd better double it's worth
            if (blockType == BlockType.ooze)
            {
                // Doubling comes before the boom bonus, so a type that is both ends at three times
                // the base value.
                pts += pts;
            }

            //boom blocks are worth half as much again.
            if (BlockController.isBoomBlock(blockType))
            {
                // Integer division: a base of 5 becomes 5 + 2 = 7.
                pts += pts / 2;
            }
        }
        else
        {
            //handling for rare corner case when it breaks the game... so we prioritize the top wall
            if (hitPosition == AutotestBounceHitPosition.topWall)
            {
                // A block hit that cannot damage scores 0 here. Its hitPosition is always a block
                // side, never topWall.
                pts++;
            }
        }

        points = pts;
    }
}

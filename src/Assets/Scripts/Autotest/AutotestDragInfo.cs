using System.Collections.Generic;
using UnityEngine;

///
/// Compute points for a shot by simulating it beforehand. Calculations are in AutotestBounceInfo.calculatePoints()
///
public sealed class AutotestDragInfo
{
	public float launchAngle;
	public List<AutotestBounceInfo> bounces;

	public AutotestDragInfo(float launch)
	{
		launchAngle = launch;
		bounces = new List<AutotestBounceInfo>(5);
	}

	/// <summary>
	/// Removes bounces from the end back to the last block hit. [wall, block, wall, wall] becomes
	/// [wall, block]; with no block hit at all, every bounce is removed.
	/// </summary>
	public void pruneFromFloor()
	{
		for(int i = bounces.Count - 1; i >= 0; i--)
		{
			if(bounces[i].hitBlock != null)
			{
				return;
			}
			bounces.PopLast();
		}
	}

    /// <returns><c>true</c>, if the simulated shot keeps going, <c>false</c> otherwise.</returns>
    public bool processNode(BallPathNode node)
    {
        if (node == null)
        {
            return false;
        }

        // the raycast for the ball's current position
        var bounceInfo = new AutotestBounceInfo();
        var hit = node.hit();

        // A node whose ray hit nothing ends the simulated path.
        if (hit.collider == null)
        {
            return false;
        }

        // check if it has hit a block
        bounceInfo.hitBlock = checkHitBlock(hit.collider);
        if (bounceInfo.hitBlock != null)
        {
            bounceInfo.blockType = bounceInfo.hitBlock.blockType;
            bounceInfo.row = bounceInfo.hitBlock.layout.rowInPlayfield;
            bounceInfo.column = bounceInfo.hitBlock.layout.liveColumn;

            //check logic for damage over time
            var pd = hit.collider.GetComponent(typeof(CollisionDelegate)) as CollisionDelegate;
            // Only blocks carrying a CollisionDelegate can turn canDamage off.
            if (pd != null)
            {
                bounceInfo.canDamage = pd.takeDamageFromBalls;
            }
        }

        //record where it hit
        bounceInfo.hitPosition = checkHitPosition(hit, bounceInfo.hitBlock);
        if (bounceInfo.hitPosition == AutotestBounceHitPosition.floor)
        {
            //if we hit the floor, don't record the node (no distance), don't record as a bounce (no points), and remove blank bounces that followed block bounces
            bounceInfo.length = 0;
            pruneFromFloor();
            return false;
        }

        bounceInfo.length = node.nodeDistance();
        // Must come after row, blockType, canDamage and hitPosition are set, because
        // calculatePoints reads all of them.
        bounceInfo.calculatePoints();
        bounces.Add(bounceInfo);

        return true;
    }

	BlockController checkHitBlock(Collider2D collider)
	{
		var block = collider.GetComponentInParent<BlockController>();
		if (block == null)
		{
			return null;
		}

		return block;
	}

	AutotestBounceHitPosition checkHitPosition(RaycastHit2D hit, BlockController hitBlock)
	{
		// Figure out if the trajectory hit a right, left, top or bottom side.
		if (hitBlock != null)
		{
			var norm = hit.normal;

			// Any positive normal y, even a slight one at a corner, counts as top. Only an exactly
			// zero y gives a side.
			if(norm.y > 0)
			{
				return AutotestBounceHitPosition.blockTop;
			}
			else if(norm.y < 0)
			{
				return AutotestBounceHitPosition.blockBottom;
			}

			return AutotestBounceHitPosition.blockSide;
		}
		else
		{
			// Checked before walls, so a floor collider is never reported as a wall.
			if (hit.collider.GetComponentInParent<LowerEdgeCollector>() != null)
			{
				return AutotestBounceHitPosition.floor;
			}

			WallCollider wc = hit.collider.GetComponentInParent<WallCollider>();
			if (wc != null)
			{
				// The top wall is known only by its GameObject name, case-insensitive. Any other
				// name counts as a side wall.
				if (wc.name.Equals("upperEdge", System.StringComparison.OrdinalIgnoreCase))
				{
					return AutotestBounceHitPosition.topWall;
				}

				return AutotestBounceHitPosition.sideWall;
			}

			return AutotestBounceHitPosition.unknown;
		}
	}

	public float distance()
	{
		float d = 0;
		for(int i = 0; i < bounces.Count; i++)
		{
			d += bounces[i].length;
		}
		return d;
	}

	public int points()
	{
		int p = 0;
		for(int i = 0; i < bounces.Count; i++)
		{
			p += bounces[i].points;
		}
		return p;
	}

	public string description()
	{
		string desc = string.Format("[{0}] launchAngle: {1}\nbounces: {2}\ndist: {3}", points(), launchAngle.ToString(), bounces.Count.ToString(), distance().ToString());
		for(int i = 0; i < bounces.Count; i++)
		{
			desc += string.Format("\n[{0}] {1}", i.ToString(), bounces[i].hitPosition.ToString());
			if (bounces[i].blockType != BlockType.eEmpty)
			{
				desc += string.Format(" -> {0} {1},{2} can damage:{3} [{4}] ", bounces[i].blockType.ToString(), bounces[i].column, bounces[i].row, bounces[i].canDamage, bounces[i].points);
			}
		}
		return desc;
	}
}

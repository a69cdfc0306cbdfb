/*
 * Wraps the aiming arrow, a singly linked chain of BallPathNode segments starting at
 * megascopeRootNode. Most queries walk the chain through nextNode: building autotest drag info,
 * checking whether a segment reaches the top, and counting bounces or distance before the first
 * segment that hits a block. Visual changes and launch-angle setup are passed to the root node,
 * and the arrow material is reapplied when ArrowModeDidChange is posted.
 */
using UnityEngine;
using System;

public sealed class DottedArrowPointer : MonoBehaviour
{
	public GameObject pointerNode;
	public BallPathNode megascopeRootNode;
	public float maxArrowDistance = 3f;
	public float ballRadiusForBounceCalculation = 0.35f;

	private void Awake()
	{
		pointerNode.SetActive(false);

		NotificationServer.instance.addObserver(gameObject, "ArrowModeDidChange", new Action(setArrowMode));
	}

	private void OnDestroy()
	{
		NotificationServer.instance.removeObserver(gameObject, "ArrowModeDidChange");
	}

	public void setArrowMode()
	{
		megascopeRootNode.setArrowMaterial();
	}

	public void pruneArrow()
	{
		if (AutotestController.isTestbot()) // Remove any nodes that are autotest only
		{
			// Setting nextNode to null both drops the autotest-only node and ends the loop, so
			// everything after the first such node is cut off.
			for (var subNode = this.megascopeRootNode; subNode != null; subNode = subNode.nextNode)
			{
				if (subNode.nextNode != null && subNode.nextNode.autotestOnly)
				{
					subNode.nextNode = null;
				}
			}
		}
	}

	public void hideArrow()
	{
		megascopeRootNode.hideArrow();
		this.gameObject.SetActive(false);
	}

	public void showArrow()
	{
		megascopeRootNode.showArrow(maxArrowDistance);
	}

	private float angleBetweenVector2(Vector2 vec1, Vector2 vec2)
	{
		Vector2 diference = vec2 - vec1;
		float sign = (vec2.y < vec1.y) ? -1.0f : 1.0f;
		return Vector2.Angle(Vector2.right, diference) * sign;
	}

	public void calculateArrow()
	{
		megascopeRootNode.setLaunchAngle(ballRadiusForBounceCalculation, false);
	}

	public AutotestDragInfo dragInfoForShot()
	{
		var dragInfo = new AutotestDragInfo(SingletonMono<PlaytimeOverseer>.instance.characterBallLauncher.launchAngle());
		for (var subNode = this.megascopeRootNode; subNode != null; subNode = subNode.nextNode)
		{
			// A false result ends the walk early, returning the info gathered so far.
			bool continues = dragInfo.processNode(subNode);
			if (!continues)
			{
				return dragInfo;
			}
		}
		return dragInfo;
	}

	public bool bouncesToTop()
	{
		for (var subNode = this.megascopeRootNode; subNode != null; subNode = subNode.nextNode)
		{
			if (subNode.doesNodeHitTop())
			{
				return true;
			}
		}
		return false;
	}

	public int bouncesToBlock()
	{
		int bounces = 0;
		// Returns the number of segments before the one that hits a block, e.g. 1 when the second
		// segment hits it; -1 if a segment hits the floor first or no segment hits a block.
		for (var subNode = this.megascopeRootNode; subNode != null; subNode = subNode.nextNode)
		{
			if (subNode.doesNodeHitFloor())
			{
				return -1;
			}
			if (subNode.doesNodeHitBlock())
			{
				return bounces;
			}

			bounces++;
		}

		return -1;
	}

	public float distanceToBlock()
	{
		float distance = 0f;
		for (var subNode = this.megascopeRootNode; subNode != null; subNode = subNode.nextNode)
		{
			// The floor check comes before the sum, so a floor hit returns -1 whatever the
			// distance; the block-hitting segment's own length is included.
			if (subNode.doesNodeHitFloor())
			{
				return -1f;
			}

			distance += subNode.nodeDistance();

			if (subNode.doesNodeHitBlock())
			{
				return distance;
			}
		}

		return -1f;
	}

    public bool chainEndsOnBlock()
    {
        return this.megascopeRootNode.doesChainEndOnBlock();
    }

    public void initializeLaunchAngle()
	{
		megascopeRootNode.setLaunchAngle(ballRadiusForBounceCalculation, true);
	}
}

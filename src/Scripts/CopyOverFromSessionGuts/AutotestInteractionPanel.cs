/*
 * Autotest task for the interaction panel. When the panel's raycast graphic accepts hits, it
 * queues a simulated tap on a playfield cell; otherwise it hands the turn to AutotestPlayGame.
 * With assisted aiming on, the tap goes to the best-scoring active block. Otherwise taps are
 * random cells, switching to a deterministic sweep after repeated taps. Each tap moves the
 * simulated finger, presses it, calls InteractionPanel.interactionAtPoint at the cell's screen
 * position and releases it on timed delays. unsuccessfulAttempts and the one-shot error flag reset
 * in OnEnable.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public sealed class AutotestInteractionPanel : AutotestTask
{
	private AutotestPlayGame							autotestPlayGame;
	private InteractionPanel							interactionControl;
	private bool										hasLoggedError = false;
	private int											unsuccessfulAttempts = 0;
	/// <summary>
	/// Number of taps after which random cells give way to the sweep.
	/// </summary>
	public int											unsuccessfulAttemptsBeforeNonRandom = 30;

	private void OnEnable()
	{
		// Each time the panel becomes active, the counters start fresh.
		hasLoggedError = false;
		unsuccessfulAttempts = 0;
	}
	
	/// <summary>
	/// Finds the scene objects once and keeps them.
	/// </summary>
	private void boot()
	{
		if (autotestPlayGame == null)
		{
			autotestPlayGame = FindObjectOfType<AutotestPlayGame>();
		}
		if (interactionControl == null)
		{
			interactionControl = FindObjectOfType<InteractionPanel>();
		}
	}

	public override void fillActionList()
	{
		actions.Add(new AutotestAction("pickInteractionPoint", pickInteractionPoint));
		actions.Add(new AutotestAction("AutoThrowSingle", this.autoThrowSingle));
	}

	public override void queueTasks()
	{
		boot();
		if (this.interactionControl.interactionGraphicForRaycasts.raycastTarget)
		{
			AutotestController.instance.queueWait();
			AutotestController.instance.queueTask(pickInteractionPoint);
			AutotestController.instance.queueWait();
		}
		else
		{
			if (this.autotestPlayGame == null)
			{
				this.autotestPlayGame = UnityEngine.Object.FindObjectOfType<AutotestPlayGame>();
			}
			this.autotestPlayGame.queueTasks();
		}
	}

	private void autoThrowSingle()
	{
		if (this.autotestPlayGame == null)
		{
			this.autotestPlayGame = UnityEngine.Object.FindObjectOfType<AutotestPlayGame>();
		}
		this.autotestPlayGame.autoThrowSingle();
	}

	private void pickInteractionPoint()
	{
		if(this.gameObject.activeInHierarchy == false)
		{
			return;
		}

		if(AutotestController.instance.useAssistedAiming == true)
		{
			assistedPick();
			return;
		}

		// The integer Range excludes its upper bound, so columns span -3..3 and rows 0..7, a 7x8
		// grid of 56 cells.
		int c = UnityEngine.Random.Range(-3, 4);
		int r = UnityEngine.Random.Range(0, 8);	

		if (this.unsuccessfulAttempts >= this.unsuccessfulAttemptsBeforeNonRandom)
		{
			// The sweep walks the grid row by row with k = attempts - threshold. With a threshold
			// of 30 and 39 attempts, k=9 gives c=-1 and r=1. After 56 sweep taps r reaches 8, so
			// the code logs once and closes.
			c = (this.unsuccessfulAttempts - this.unsuccessfulAttemptsBeforeNonRandom) % 7 - 3;
			r = (this.unsuccessfulAttempts - this.unsuccessfulAttemptsBeforeNonRandom) / 7;

			if (r >= 8)
			{
				if(hasLoggedError == false)
				{
					List<string> blocks = PlaytimeOverseer.instance.levelBuilder.allActiveBlocks().Select(layout => $"{layout.gameObject.name} - pos: {layout.transform.position.x}, {layout.transform.position.y}").ToList();
					MDebug.LogError($"[AutotestInteractionPanel] The testbot tapped every square but found no blocks. HOW?!? Check the GIF capture to work it out. Current active block names: {SystemHelper.listToString(blocks)}");
					hasLoggedError = true;
				}

				pressButtonWithName("CloseButton");
				return;
			}
		}		

		Vector3 worldPosition = PlaytimeOverseer.instance.positionForBlock(c, r);
		Vector3 uiPosition = MenuController.instance.uiPositionForWorldPosition(worldPosition);
		
		AutotestController.resetActionInterval(0.35f);
		AutotestController.instance.upFinger();
		
		// Nested delays: the finger goes down after 0.15 s, then the interaction runs 0.1 s later
		// and the release 0.2 s later.
		AutotestController.instance.moveFingerToPosition(uiPosition, 0.14f);
		AnimationHelper.playAfterDelay(this, 0.15f, () =>
		{
			AutotestController.instance.downFinger();
			
			AnimationHelper.playAfterDelay(this, 0.1f, () =>
			{
				if(this.interactionControl == null)
				{
					this.interactionControl = UnityEngine.Object.FindObjectOfType<InteractionPanel>();
				}
				// The interaction is invoked directly at the cell's screen point rather than left
				// to the simulated finger.
				this.interactionControl.interactionAtPoint(GameCamera.worldToScreenPoint(worldPosition));
			});
			
			AnimationHelper.playAfterDelay(this, 0.2f, () =>
			{
				AutotestController.instance.upFinger();
			});
		});
		// Incremented right after scheduling, before the delayed interaction runs, so every tap
		// counts toward the sweep threshold.
		this.unsuccessfulAttempts++;

		if(PlaytimeOverseer.instance.activeBlockCount() == 0)
		{
			if(hasLoggedError == false)
			{
				MDebug.LogError("[AutotestInteractionPanel] The testbot has somehow managed to activate the Mallet powerup with no active blocks. HOW?!? Check the GIF capture to work it out.");
				hasLoggedError = true;
			}
			pressButtonWithName("CloseButton");
		}
	}

	/// <summary>
	/// Same tap sequence as the random pick, aimed at bestBlockToMallet's column and row. It
	/// returns early, after logging once, when no blocks are active, and it always ends by pressing
	/// CloseButton.
	/// </summary>
	private void assistedPick()
	{
		if(this.gameObject.activeInHierarchy == false)
		{
			return;
		}

		if(PlaytimeOverseer.instance.activeBlockCount() == 0)
		{
			if(hasLoggedError == false)
			{
				MDebug.LogError("[AutotestInteractionPanel] The testbot has somehow managed to activate the Mallet powerup with no active blocks. HOW?!? Check the GIF capture to work it out.");
				hasLoggedError = true;
			}
			pressButtonWithName("CloseButton");
			return;
		}


		BlockLayout layout = bestBlockToMallet();
		int c = layout.liveColumn;
		int r = layout.rowInPlayfield;

		Vector3 worldPosition = PlaytimeOverseer.instance.positionForBlock(c, r);
		Vector3 uiPosition = MenuController.instance.uiPositionForWorldPosition(worldPosition);
		
		AutotestController.resetActionInterval(0.35f);
		AutotestController.instance.upFinger();
		
		AutotestController.instance.moveFingerToPosition(uiPosition, 0.14f);
		AnimationHelper.playAfterDelay(this, 0.15f, () =>
		{
			AutotestController.instance.downFinger();
			
			AnimationHelper.playAfterDelay(this, 0.1f, () =>
				{
					if(this.interactionControl == null)
					{
						this.interactionControl = UnityEngine.Object.FindObjectOfType<InteractionPanel>();
					}
					this.interactionControl.interactionAtPoint(GameCamera.worldToScreenPoint(worldPosition));
				});
			
			AnimationHelper.playAfterDelay(this, 0.2f, () =>
				{
					AutotestController.instance.upFinger();
				});
		});
		this.unsuccessfulAttempts++;
		// From the fifth assisted tap since the panel was enabled, the error is logged on every
		// call; hasLoggedError is set but not checked here.
		if(this.unsuccessfulAttempts >= 5)
		{
			MDebug.LogError("[AutotestInteractionPanel] The testbot has tried to hit 5 active blocks to no avail. something bad.");
			hasLoggedError = true;
		}

		pressButtonWithName("CloseButton");
	}

	/// <summary>
	/// Only a score above 0 can win, and ties keep the first block found. If every block scores 0,
	/// for example when none has a BlockController, a random active block is returned.
	/// </summary>
	private BlockLayout bestBlockToMallet()
	{
		List<BlockLayout> allBlocks = PlaytimeOverseer.instance.levelBuilder.allActiveBlocks();

		int highestPoints = 0;
		BlockLayout winner = null;

		for(int i = 0; i < allBlocks.Count; i++)
		{
			int points = pointsForBlock(allBlocks[i]);
			if(points > highestPoints)
			{
				highestPoints = points;
				winner = allBlocks[i];
			}
		}

		if(winner == null)
		{
			return PlaytimeOverseer.instance.levelBuilder.allActiveBlocks().PickRandom();
		}

		return winner;
	}

	/// <summary>
	/// Starts from current hit points and stacks multipliers. For example, an armor block with 3
	/// hit points in row 7 scores 3*2=6, then 6*5=30 because rows above 6 are boosted.
	/// </summary>
	private int pointsForBlock(BlockLayout layout)
	{
		int points = 0;
		BlockController controller = layout.GetComponent<BlockController>();
		if(controller == null)
		{
			return 0;
		}

		points += controller.currentHitPoints;

		if(layout.blockType == BlockType.ooze)
		{
			points *= 2;
		}

		if(BlockController.isArmorBlock(layout.blockType))
		{
			points *= 2;
		}

		if(BlockController.isMovingBlock(layout.blockType))
		{
			points *= 2;
		}

		if(BlockController.isBoomBlock(layout.blockType))
		{
			points *= 3;
		}

		if(layout.blockType == BlockType.knock && controller.secondaryBlockType != BlockType.ballCrate)
		{
			points *= 3;
		}

		if(layout.blockType == BlockType.polymorph && controller.secondaryBlockType == BlockType.ballCrate)
		{
			points *= 10;
		}

		if(layout.rowInPlayfield > 6)
		{
			points *= 5;
		}

		return points;
	}
}

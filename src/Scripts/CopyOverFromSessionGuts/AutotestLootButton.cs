/*
 * Base autotest task that presses a button whose name is drawn from a LootDropTable built lazily
 * from lootTableEntries. Subclasses override fillTable or pickButton to change the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class AutotestLootButton : AutotestTask
{
	protected LootDropTable						lootTable;
	public List<LootEntry>						lootTableEntries = new List<LootEntry>();

	public override void queueTasks()
	{
		AutotestController.instance.queueWait();
		AutotestController.instance.queueTask(pickButton);
		AutotestController.instance.queueWait();
	}

	public override void fillActionList()
	{
		// The table is built once and reused; each entry also becomes its own manual action.
		if(lootTable == null)
		{
			fillTable();
		}
		actions.Add(new AutotestAction("Pick Button from Loot Table", pickButton));

		List<string> allEntries = lootTable.allEntries();
		for(int i = 0; i < allEntries.Count; i++)
		{
			// A fresh local per iteration, so each delegate presses its own name.
			string theName = allEntries[i];
			actions.Add(new AutotestAction("[" + theName + "]", delegate()
				{
					pressButtonWithName(theName);
				}));
		}
	}

	public virtual void pickButton()
	{
		if(lootTable == null)
		{
			fillTable();
		}

		string name = lootTable.dropLoot();
		pressButtonWithName(name);
	}

	protected virtual void fillTable()
	{
		lootTable = new LootDropTable();	
		for(int i = 0; i < lootTableEntries.Count; i++)
		{
			lootTable.addEntry(lootTableEntries[i]);		
		}	
	}
}

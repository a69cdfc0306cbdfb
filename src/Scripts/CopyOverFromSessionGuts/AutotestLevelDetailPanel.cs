/*
 * Loot-button task that rebuilds its table on every pick: only boostOnlyButtons while
 * playfieldHighlightPanel shows, the inherited entries otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class AutotestLevelDetailPanel : AutotestLootButton
{
	public List<LootEntry>					boostOnlyButtons;

	public override void pickButton()
	{
		lootTable = null;
		base.pickButton();
	}

	protected override void fillTable()
	{
		if(MenuController.panelIsShowing("playfieldHighlightPanel") == true)
		{
			lootTable = new LootDropTable();	
			for(int i = 0; i < boostOnlyButtons.Count; i++)
			{
				lootTable.addEntry(boostOnlyButtons[i]);	
			}	
		}
		else 
		{
			base.fillTable();
		}
	}
}

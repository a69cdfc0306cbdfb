/*
 * Checks that drawing from the free-gift loot bag yields each of its 13 entries once per round,
 * also after controllers are booted a second time, that resetting the bag starts a full round
 * again, and that an unknown table name yields null.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public sealed class LootTests : Scene
{
	static List<string> drop(int times)
	{
		return Enumerable.Range(0, times).Select(_ => LootDropTableController.instance.dropLootFromBag("freegift_loot_drop")).ToList();
	}

	[Fact]
	public void theFreeGiftBagGivesEveryEntryOnceBeforeRepeatingAlsoAfterASecondBoot()
	{
		bootControllers();
		restart();
		bootControllers();
		List<string> entries = LootDropTableController.instance.tableWithName("freegift_loot_drop").allEntries();
		Assert.Equal(13, entries.Count);

		List<string> round = drop(13);
		Assert.Equal(entries.OrderBy(e => e), round.OrderBy(e => e));
		// These three draws start a new round, so no entry may repeat among them.
		List<string> next = drop(3);
		Assert.Equal(3, next.Distinct().Count());

		LootDropTableController.instance.resetBag("freegift_loot_drop");
		Assert.Equal(entries.OrderBy(e => e), drop(13).OrderBy(e => e));
		Assert.Null(LootDropTableController.instance.dropLootFromBag("no_such_table"));
	}
}

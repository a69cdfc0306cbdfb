/*
 * Exercises CraftingController directly and through the UI. The first test awards items, crafts,
 * then restarts and boots the controllers again to check that crafted patterns, unlocks and
 * ingredient counts are read back. The second taps between the crafting tabs and checks that each
 * shows only its own scroll list.
 */
using UnityEngine;
using Xunit;

public sealed class CraftingTests : Scene
{
	static CraftingController crafting
	{
		get { return CraftingController.instance; }
	}

	static int count(string ingredientID)
	{
		return crafting.ingredientWithID(ingredientID).count();
	}

	[Fact]
	public void craftingNeedsAnUnlockedPatternAndItsIngredientsConsumesThemAndIsKeptAfterARestart()
	{
		bootControllers();
		CraftingPattern stripes = crafting.patternWithID("stripes");
		AwardPanelController.awardItemNoFanfare("feather", 3, "test");
		AwardPanelController.awardItemNoFanfare("shell", 1, "test");
		// Three feathers and one shell are not enough on their own, because stripes is still
		// locked.
		Assert.False(crafting.tryCraftPattern(stripes));

		AwardPanelController.awardItemNoFanfare("stripes", 1, "test");
		Assert.True(crafting.patternIsUnlocked("stripes"));
		// Crafting stripes takes 2 feathers and 1 shell: feathers go from 3 to 1 and shells from 1
		// to 0, and a second attempt fails without consuming anything.
		Assert.True(crafting.tryCraftPattern(stripes));
		Assert.Equal(1, count("feather"));
		Assert.Equal(0, count("shell"));
		Assert.False(crafting.tryCraftPattern(stripes));
		Assert.Equal(1, count("feather"));

		CraftingPattern polka = crafting.patternWithID("polka");
		crafting.awardPatternByName("polka");
		AwardPanelController.awardItemNoFanfare("leaf", 2, "test");
		// Two leaves don't satisfy polka, and the failed attempt must leave both leaves in place.
		Assert.False(crafting.tryCraftPattern(polka));
		Assert.False(polka.isCrafted());
		Assert.Equal(2, count("leaf"));

		restart();
		bootControllers();
		// Only stripes was crafted; polka stays unlocked but uncrafted.
		Assert.Equal(1, crafting.craftedPatternCount());
		Assert.True(crafting.patternWithID("stripes").isCrafted());
		Assert.True(crafting.patternIsUnlocked("polka"));
		Assert.Equal(1, count("feather"));
		Assert.Equal(2, count("leaf"));
		Assert.Equal(0, FrameLoop.exceptionCount);
	}

	[Fact]
	public void aCraftingTabShowsOnlyItsOwnList()
	{
		bootToMap(8);
		Player.tap("BottomBar/NavButtons/CraftingButton");
		Assert.True(Player.shows("Patterns/PatternsScroll"));
		Assert.False(Player.shows("IngredientsScroll"));
		Player.tap("IngredientsButton");
		Assert.True(Player.shows("Ingredients/IngredientsScroll"));
		Assert.False(Player.shows("PatternsScroll"));
	}
}

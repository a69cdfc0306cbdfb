/// <summary>
/// A fixed set of named game state locks, numbered in declaration order from zero.
/// </summary>
public enum GameStateLocks
{
    firstLevelTutorialComplete,
    fastForwardTutorial,
    starChestTutorial,
    firstIngredient,
    firstPattern,
    freeGifts,
    dailyChallenge,
    dynamicDifficulty,
    heartShopPromo,
    lifeRefillFirstTime,
    starCountv2
}

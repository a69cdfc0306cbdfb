/*
 * Reads one definition command's positional arguments into fields and tells whether the definition
 * names a next link in its chain.
 */
using System.Collections.Generic;

// ----------------------------------------------
// AchievementDefinition
// Each unique achievement has an associated 
// definition which defines all generic information
// like the name of the achievement and a reward
// ----------------------------------------------

public sealed class AchievementDefinition
{
  public string achievementID;
  public string englishLoc;
  public string flavorLocKey;
  public string englishFlavor;
  public string behaviourKey;
  public string iconName;
  public string reward = string.Empty;
  public string nextAchievementInChain = string.Empty;
  public string gpgsID = string.Empty;
  public string steamID = string.Empty;

  public int goalCount;
  public int chainNumber;
  public int chainTotal;
  public float progress;

  public List<string> args = new List<string>();

  public AchievementDefinition(Command theCommand)
  {
    // Argument 0 is skipped, and the following positions must appear in exactly this order.
    int index = 1;
    achievementID = theCommand[index++];
    englishLoc = theCommand[index++];
    flavorLocKey = theCommand[index++];
    englishFlavor = theCommand[index++];
    iconName = theCommand[index++];
    behaviourKey = theCommand[index++];
    goalCount = theCommand.intForArg(index++);
    reward = theCommand[index++];
    nextAchievementInChain = theCommand[index++];
    chainNumber = theCommand.intForArg(index++);
    chainTotal = theCommand.intForArg(index++);
    // recapitalize is called before the two platform IDs are read and reToLower after them, so
    // only those two reads fall between the calls.
    theCommand.recapitalize();
    gpgsID = theCommand[index++];
    steamID = theCommand[index++];
    theCommand.reToLower();
    // Every argument after the platform IDs is kept as extra args.
    args.AddRange(theCommand.slicedArgList(index));
  }

  public bool hasChainedAchievement()
  {
    // Both an empty string and "none" mean the chain ends here.
    if (nextAchievementInChain == string.Empty)
    {
      return false;
    }
    if (nextAchievementInChain == "none")
    {
      return false;
    }
    return true;
  }
}

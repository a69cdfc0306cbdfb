/// <summary>
/// Names the four powerup callouts: mallet, bomb, shuffler and freeze.
/// </summary>
public enum CalloutType
{
	mallet,
	bomb,
	shuffler,
	freeze
}

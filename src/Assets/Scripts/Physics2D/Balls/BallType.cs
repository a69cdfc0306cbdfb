/// <summary>
/// Lists the ball kinds: bomb, standard and super.
/// </summary>
public enum BallType
{
	bomb,
	standard,
	super
}

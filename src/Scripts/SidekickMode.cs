/// <summary>
/// Modes whose names SidekickController cross-fades to as Animator state names.
/// </summary>
public enum SidekickMode
{
	idle
}

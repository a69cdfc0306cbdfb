/// <summary>
/// Conditions on a block that can start an animated tutorial event.
/// </summary>
public enum AnimatedTutorialTrigger
{
	onscreen,
	survive,
	damaged,
	destroy
}

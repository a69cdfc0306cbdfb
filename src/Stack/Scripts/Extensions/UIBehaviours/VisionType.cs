/// <summary>
/// Vision types: normal sight and three kinds of colour blindness.
/// </summary>
public enum VisionType
{
		normal,
		protanopia,
		deuteranopia,
		tritanopia
}

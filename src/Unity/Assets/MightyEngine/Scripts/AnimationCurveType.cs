/// <summary>
/// The curve kinds that AnimationHelper.curveWithType maps to its curves.
/// </summary>
public enum AnimationCurveType
{
    Linear,
    EaseIn,
    EaseOut,
    EaseInOutMedium,
    Overshoot
}

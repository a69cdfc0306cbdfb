/// <summary>
/// Immutable pair of intensity and duration, fixed in the constructor.
/// </summary>
public sealed class ShakeParams
{
    public readonly float intensity;
    public readonly float duration;

    public ShakeParams(float intensity, float duration)
    {
        this.intensity = intensity;
        this.duration = duration;
    }
}

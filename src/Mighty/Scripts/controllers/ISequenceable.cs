/// <summary>
/// Implementers report whether they need real time and accept a tick count.
/// </summary>
public interface ISequenceable
{
    bool requiresRealTime();

    void setTicks(int ticks);
}
